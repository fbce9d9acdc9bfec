/*
 * Runs a quest cart that waits until the hero comes within WakeRadius, then rises and trails the
 * hero. A hurt hero drops it back to waiting after a delay. ArriveAt steers it to a spot where
 * Arrive ends the delivery. Update drives a state machine over State, and each rise or fall passes
 * through Transition while a coroutine waits out its animation; transitionState holds where that
 * coroutine will end. Navigator door events hide the cart and show it again only in the room it
 * belongs to, carrying it along while it follows. Quest end destroys it, and OnDestroy drops the
 * subscriptions Awake made.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using DG.Tweening;
using NodeCanvas;

using BELTENIX;
using BELTENIX.Depth;
using BELTENIX.Steering;
using BELTENIX.Quests;

/// <summary>
/// Awake and Update read both components through GetComponent without null checks, so they must be
/// present.
/// </summary>
[RequireComponent (typeof(SteeringAgent))]
[RequireComponent (typeof(Rigidbody2D))]
public class FollowHeroPlatform : MonoBehaviour, IPausable {
	//------------------------------------------------------------------------------------------------
	// public variables
	//
	// WakeRadius: the distance between this and the hero at which I should begin following
	public float WakeRadius = 1.0f;
	/// <summary>
	/// While following, the cart is steered only when farther than this from the hero, and then
	/// toward the point this far short of the hero.
	/// </summary>
	public float FollowRadius = 2.0f;
	// how close cart needs to be before it's "there" to stop
	public float ArriveRadius = 0.1f;
	/// <summary>
	/// Extra seconds added to every fall except the first, keeping the cart in Transition that much
	/// longer after a hit.
	/// </summary>
	public float SleepTimeOnHit = 1.0f;
	public float MarkerFadeTime = 0.5f;

	// display
	public SpriteRenderer PackageSprite;

	// animation
	public Animator PlatformAnimator;
	public Animator RingAnimator;

	public AnimationClip RiseAnimation;
	public AnimationClip FallAnimation;
	public AnimationClip RingPulseAnimation;
	public AnimationClip RingWaitAnimation;

	// marker
	public GameObject Marker;

	#region Enums
	/// <summary>
	/// Update has no case for Transition or Arrived, so the cart gets no new steering orders in
	/// those states.
	/// </summary>
	public enum State {
		Waiting,
		Transition,
		Following,
		Arriving,
		Arrived
	}
	#endregion

	#region Reference Variables
	/// <summary>
	/// Lets the marker tweens start once per change into or out of Waiting rather than every frame.
	/// </summary>
	private bool markerOn = false;

	private State state = State.Waiting;
	// The state the pending rise or fall ends in.
	private State transitionState;
	private SteeringAgent steering;
	private Rigidbody2D rigidbody2D;
	private Vector2 arriveLocation;

	/// <summary>
	/// Guards against subscribing twice when StartFollowing resubscribes after Arrive removed these
	/// handlers.
	/// </summary>
	private bool listeningToHero = false;

	/// <summary>
	/// Shared with the steering agent; Update only changes its TargetLocation.
	/// </summary>
	private ApproachLocationSteering approachLocationSteering = new ApproachLocationSteering();

	/// <summary>
	/// The room the cart belongs to; door exits compare it with the navigator's current room to
	/// decide whether to show the cart.
	/// </summary>
	RoomNode currentRoomNode;
	#endregion

	public PauseFlags PauseFlags {
		get {
			return PauseFlags.Entities;
		}
	}

	public State CurrentState {
		get {
			return state;
		}
	}

	void Awake () {
		DepthInfo depthInfo = gameObject.AddComponent< DepthInfo >();
		depthInfo.ResetAnchor();
		// Keeps the anchor's x and puts its y at 0 for depth sorting.
		depthInfo.RelativeAnchor = new Vector2(depthInfo.RelativeAnchor.x, 0.0f);
		depthInfo.ChildrenFollow = true;

		rigidbody2D = GetComponent< Rigidbody2D >();

		steering = GetComponent< SteeringAgent >();
		steering.Behaviour = approachLocationSteering;

		transform.SetParent( Gameplay.Instance.transform, true );
		currentRoomNode = Gameplay.Instance.Navigator.CurrentRoom;

		Marker.SetActive( false );

		Gameplay.Instance.Hero.Health.OnHurt += OnHeroHurt;
		Gameplay.Instance.Navigator.DoorEntryFinished += OnDoorEntryFinished;
		Gameplay.Instance.Navigator.DoorExitStarted += OnDoorExitStarted;
		QuestController.ActiveQuestRuntime.QuestEnded += OnQuestEnded;

		listeningToHero = true;

		// initialize gets past the early return, since state already starts as Waiting, and skips
		// SleepTimeOnHit.
		StartWaiting( State.Waiting, true );

		PauseStack.Instance.AddPausable( this );

		SetupComponents();
	}


	void SetupComponents() {
		// Passing true includes inactive children, so handlers under hidden objects are hooked
		// too.
		AnimationTriggerHandler[] animationTriggerHandlers = GetComponentsInChildren< AnimationTriggerHandler >( true );
		foreach( AnimationTriggerHandler handler in animationTriggerHandlers ) {
			handler.OnPostSoundEvent += OnPostSoundEvent;
		}
	}



	void OnQuestEnded(bool success, Status treeStatus)
	{
		Destroy( gameObject );
	}


	void Reset() {
		gameObject.layer = LayerMask.NameToLayer( "HeroTrigger" );
	}

	void OnDestroy () {
		PauseStack.Instance.RemovePausable( this );

		Gameplay.Instance.Hero.Health.OnHurt -= OnHeroHurt;
		Gameplay.Instance.Navigator.DoorEntryFinished -= OnDoorEntryFinished;
		Gameplay.Instance.Navigator.DoorExitStarted -= OnDoorExitStarted;
		// Only the quest runtime is null-checked here; the other unsubscriptions assume Gameplay
		// and the hero still exist.
		if ( QuestController.ActiveQuestRuntime != null ) {
			QuestController.ActiveQuestRuntime.QuestEnded -= OnQuestEnded;
		}
	}

	void Update () {
		// check distance to hero
		Vector2 distFromHero = ( Gameplay.Instance.Hero.transform.position - transform.position ).XY();

		// show marker if no longer following
		if ( !markerOn && state == State.Waiting ) {
			Marker.SetActive( true );
			foreach( SpriteRenderer sr in Marker.GetComponentsInChildren< SpriteRenderer >() ) {
				sr.DOColor( Color.white , MarkerFadeTime );
			}
			markerOn = true;
		} else if( markerOn && state != State.Waiting ) {
			foreach( SpriteRenderer sr in Marker.GetComponentsInChildren< SpriteRenderer >() ) {
				// Each renderer's fade deactivates the whole marker when it completes.
				sr.DOColor( new Color( 1.0f , 1.0f , 1.0f , 0.0f ), MarkerFadeTime ).OnComplete( ()=>{
					Marker.SetActive( false );
				});
			}
			markerOn = false;
		}

		switch( state ) {
			case State.Waiting:
				if ( distFromHero.magnitude <= WakeRadius ) {
					StartFollowing();
				}
				break;

			case State.Following:
				if ( distFromHero.magnitude > FollowRadius ) {
					// Example: hero 5 units away with FollowRadius 2 gives a target 3 units toward
					// the hero, leaving 2 between them.
					float distToHero = distFromHero.magnitude - FollowRadius;
					Vector2 dirToHero = distFromHero.normalized;
					Vector2 targetLocation = this.transform.position.XY() + distToHero * dirToHero;
					approachLocationSteering.TargetLocation = targetLocation;
					steering.IsSteering = true;
				} else {
					steering.IsSteering = false;
				}
				break;
				
			case State.Arriving: {
				Vector2 distFromArrive = arriveLocation - transform.position.XY();
				if ( distFromArrive.magnitude > ArriveRadius ) {
					approachLocationSteering.TargetLocation = arriveLocation;
					steering.IsSteering = true;
				} else {
					Arrive();
					// Zeroing velocity stops the body from drifting past the spot once steering is
					// turned off.
					rigidbody2D.velocity = Vector2.zero;
					steering.IsSteering = false;
				}
				break;
			}
		}
	}

	public void StartFollowing() {
		// Only Following returns early; a call during Transition or Arrived restarts the rise.
		if ( state == State.Following ) return;

		Audio.PostEvent( "Quest_Cart_Pickup" , gameObject );

		state = State.Transition;

		// Arrive removes only these two handlers, so DoorEntryFinished is not added again.
		if ( !listeningToHero && Gameplay.Instance != null ) {
			Gameplay.Instance.Hero.Health.OnHurt += OnHeroHurt;
			Gameplay.Instance.Navigator.DoorExitStarted += OnDoorExitStarted;
			listeningToHero = true;
		}

		PlatformAnimator.Play( RiseAnimation.name );

		// A pending fall would end this rise with its own state.
		StopAllCoroutines();
		transitionState = State.Following;
		StartCoroutine( OnRiseDone() );
	}

	IEnumerator OnRiseDone() {
		// The state becomes Following only after the rise clip has played, so Update does not
		// steer mid-animation.
		yield return new WaitForSeconds( RiseAnimation.length );

		RingAnimator.Play( RingPulseAnimation.name );

		state = State.Following;
	}

	void StartWaiting( State nextState = State.Waiting, bool initialize = false ) {
		if ( state == State.Waiting && !initialize ) return;

		Audio.PostEvent( "Quest_Cart_Lost" , gameObject );

		state = State.Transition;

		steering.IsSteering = false;

		PlatformAnimator.Play( FallAnimation.name );
		RingAnimator.Play( RingWaitAnimation.name );

		// A pending rise would end this fall with its own state.
		StopAllCoroutines();
		transitionState = nextState;
		StartCoroutine( OnFallDone( nextState, initialize ) );
	}

	IEnumerator OnFallDone( State nextState, bool initialize ) {
		// Example: a 0.5 s fall with SleepTimeOnHit 1.0 waits 1.5 s after a hit, but only 0.5 s
		// for the initial fall.
		yield return new WaitForSeconds( FallAnimation.length + ( initialize ? 0.0f : SleepTimeOnHit ) );

		state = nextState;
	}

	void OnHeroHurt( int damage ) {
		// Zero damage is ignored, and hits during Arriving do not interrupt the delivery.
		if ( damage > 0 && state != State.Arriving ) {
			StartWaiting();
		}
	}

	void OnDoorEntryFinished( DoorNode doorNode ) {
		// Hiding stops the pending rise or fall, so the state it ends in is taken now.
		if ( state == State.Transition ) state = transitionState;
		// A shown cart stands in the room being left; one woken while that room loaded took the room before.
		if ( gameObject.activeSelf ) currentRoomNode = Gameplay.Instance.Navigator.CurrentRoom;
		// The cart stays hidden until OnDoorExitStarted finds it in its own room.
		gameObject.SetActive( false );
	}

	void OnDoorExitStarted( DoorNode doorNode ) {
		if ( state == State.Following ) {
			// A following cart moves to the hero and adopts the room the hero is entering.
			currentRoomNode = Gameplay.Instance.Navigator.CurrentRoom;
			transform.position = Gameplay.Instance.Hero.transform.position;
		}

		// A cart left waiting in another room stays hidden.
		if ( currentRoomNode == Gameplay.Instance.Navigator.CurrentRoom ) {
			gameObject.SetActive( true );
		}
	}

	public void Arrive() {
		Audio.PostEvent( "Quest_Cart_Delivered" );

		StartWaiting( State.Arrived );

		// DoorEntryFinished stays subscribed, so once a door hides the delivered cart it is not
		// shown again unless StartFollowing resubscribes.
		Gameplay.Instance.Hero.Health.OnHurt -= OnHeroHurt;
		Gameplay.Instance.Navigator.DoorExitStarted -= OnDoorExitStarted;
		listeningToHero = false;
	}

	public void ArriveAt( Vector2 location ) {
		arriveLocation = location;
		// Sets the state directly without a Transition, and Update steers toward the location from
		// the next frame.
		state = State.Arriving;
	}

	#region IPausable
	Vector2 pausedVelocity;

	public virtual void OnPause() {
		// The velocity is stored so OnResume can restore it exactly.
		pausedVelocity = rigidbody2D.velocity;
		rigidbody2D.velocity = Vector2.zero;
	}

	public virtual void OnResume() {
		rigidbody2D.velocity = pausedVelocity;
	}
	#endregion

	#region Sound
	void OnPostSoundEvent( string key ) {
		// Forwards sound keys from child animation trigger handlers, posted on this object.
		Audio.PostEvent( key , gameObject );
	}
	#endregion
}
