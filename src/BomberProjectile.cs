/*
 * Drops a bomb onto the grid cell the hero car holds at setup time and damages whatever occupies
 * that cell when the fall ends. Setup parents the bomb to DrivingTarget at that cell, replays the
 * reticule fade-in, and starts a linear tween that lowers the shadow height to zero. When that
 * tween completes, Done hurts the cell's occupant and Explode hides the bomb, fades the reticule
 * out and plays the explosion. The explosion's "Done" animation trigger then removes the bomb. The
 * reticule tweens only write reticuleColorMultiplier, and Update copies that value to the renderer
 * every frame.
 */
using DG.Tweening;
using DG.Tweening.Core;
using BELTENIX;
using BELTENIX.Driving;
using PathologicalGames;
using UnityEngine;

public class BomberProjectile : BaseProjectile
{
	public ShadowController ShadowController;

	public Animator Explosion;

	public AnimationClip ExplodeAnim;

	public GameObject Reticule;

	public float ReticuleFadeDuration = 0.5f;

	public Vector3 ReticuleScaleMax = new Vector3(1.5f, 1.5f, 1.5f);

	private Vector2 targetPosition;

	private MeshRenderer bombGafRenderer;

	private MeshRenderer reticuleGafRenderer;

	/// <summary>
	/// Built once in Awake and replayed with Restart on each Setup, so a pooled bomb reuses the
	/// same sequence.
	/// </summary>
	private Sequence reticuleFadeIn;

	private Sequence reticuleFadeOut;

	private MaterialPropertyBlock reticuleMaterialProperties;

	/// <summary>
	/// The two fade tweens read and write this value. Update then sends it to the reticule shader.
	/// </summary>
	private Color reticuleColorMultiplier;

	private FollowRoad explosionFollowRoad;

	/// <summary>
	/// Captured in Awake so that Setup can put the explosion back after FallBack has moved it.
	/// </summary>
	private Vector3 explosionInitialPosition;

	private Tween fallTween;

	/// <summary>
	/// Set only when OnPause actually stopped a running fall. Because of it, OnResume never starts
	/// a fall that had not been playing.
	/// </summary>
	private  bool wasPlayingFall  ;

	protected override void Awake()
	{
		base.Awake();
		bombGafRenderer = ShadowController.GetComponent<MeshRenderer>();
		reticuleGafRenderer = Reticule.GetComponent<MeshRenderer>();
		AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
		animationTriggerHandler.OnTrigger += OnTrigger;
		// SetAutoKill(false) keeps the sequence alive after it finishes so it can be replayed. The
		// Pause call keeps it idle until Setup restarts it.
		reticuleFadeIn = DOTween.Sequence().SetAutoKill( false );
		reticuleFadeIn.AppendCallback( new TweenCallback( ShowReticule ) );
		reticuleFadeIn.Append( DOTween.To( new DOGetter<Color>( GetReticuleColorFadeIn ), new DOSetter<Color>( SetReticuleColorFadeIn ), Color.white, ReticuleFadeDuration ) );
		// Starts at 0.1s, overlapping the colour fade. It shrinks the reticule from
		// ReticuleScaleMax, which ShowReticule sets, down to one with an OutBack overshoot.
		reticuleFadeIn.Insert( 0.1f, Reticule.transform.DOScale( Vector3.one, ReticuleFadeDuration ).SetEase( Ease.OutBack ) );
		reticuleFadeIn.Pause<Sequence>();
		reticuleFadeOut = DOTween.Sequence().SetAutoKill( false );
		// Fades the alpha to zero while the reticule grows back to ReticuleScaleMax. HideReticule
		// then deactivates it when the sequence completes.
		reticuleFadeOut.Append( DOTween.To( new DOGetter<Color>( GetReticuleColorFadeOut ), new DOSetter<Color>( SetReticuleColorFadeOut ), new Color( 1f, 1f, 1f, 0f ), ReticuleFadeDuration ) );
		reticuleFadeOut.Insert( 0.1f, Reticule.transform.DOScale( ReticuleScaleMax, ReticuleFadeDuration ).SetEase( Ease.InBack ) );
		reticuleFadeOut.OnComplete( new TweenCallback( HideReticule ) );
		reticuleFadeOut.Pause<Sequence>();
		reticuleMaterialProperties = new MaterialPropertyBlock();
		explosionFollowRoad = Explosion.GetComponent<FollowRoad>();
		explosionInitialPosition = explosionFollowRoad.transform.localPosition;
	}
	public void Setup( Bomber bomber, ProjectileAttackData data )
	{
		// The direction passed here has no effect on motion, because the velocity is zeroed next.
		// The bomb is placed, not moved.
		base.Setup( bomber.gameObject, Vector2.down, data.Damage, data.DamageType, data.ImpactSound, data.KnockbackForce, Hero.AttackType.None );
		rigidbody2D.velocity = Vector2.zero;
		DrivingGridNavigator navigator = HeroCar.Instance.GetComponent<DrivingGridNavigator>();
		// The cell is fixed here, at drop time. Done checks the occupant of this same cell, so a
		// car that has left it is not hit.
		targetPosition = DrivingTarget.Instance.GetGridPoint( navigator.Lane, navigator.Slot );
		transform.parent = DrivingTarget.Instance.transform;
		// The parent is set first so that targetPosition is read in DrivingTarget's local space.
		transform.localPosition = targetPosition;
		reticuleFadeIn.Restart( true );
		ShadowController.shadow.gameObject.SetActive( true );
		Explosion.gameObject.SetActive( false );
		explosionFollowRoad.ResetFallBack();
		explosionFollowRoad.transform.localPosition = explosionInitialPosition;
		bombGafRenderer.enabled = true;
		// The start height is Speed × BombFallDuration, and the linear tween brings it to zero
		// over BombFallDuration, so the shadow closes at Speed units per second. For example,
		// Speed 4 and a duration of 1.5 give a start height of 6.
		ShadowController.ShadowHeight = Speed * bomber.BombFallDuration;
		fallTween = DOTween.To( new DOGetter<float>( () => ShadowController.ShadowHeight ), new DOSetter<float>( h => ShadowController.ShadowHeight = h ), 0f, bomber.BombFallDuration );
		fallTween.SetEase( Ease.Linear );
		fallTween.OnComplete( new TweenCallback( Done ) );
	}

	protected override void Update()
	{
		base.Update();
		// The property block is reapplied every frame because the tweens change only the field,
		// not the material.
		reticuleMaterialProperties.SetColor( "_CustomColorMultiplier", reticuleColorMultiplier );
		reticuleGafRenderer.SetPropertyBlock( reticuleMaterialProperties );
	}

	public override void OnPause()
	{
		base.OnPause();
		if( fallTween.IsPlaying() == true )
		{
			fallTween.Pause<Tween>();
			wasPlayingFall = true;
		}
	}

	public override void OnResume()
	{
		base.OnResume();
		if( wasPlayingFall == true )
		{
			fallTween.Play<Tween>();
			wasPlayingFall = false;
		}
	}

	private void Done()
	{
		// Turns the stored local point back into a lane and slot, giving the same cell that was
		// targeted in Setup.
		int lane = DrivingTarget.Instance.GetLane( targetPosition.y, Space.Self );
		int slot = DrivingTarget.Instance.GetSlot( targetPosition.x, Space.Self );
		DrivingGridNavigator navigator = DrivingTarget.Instance.GetOccupant( lane, slot );
		if( navigator != null )
		{
			Entity entity = navigator.GetComponent<Entity>();
			if( entity != null )
			{
				entity.Hurt( shooter, damage, damageType, impactSound, heroAttackType, 0f, false, true );
			}
		}
		// The bomb explodes whether or not the cell had an occupant.
		Explode();
	}

	private void Explode()
	{
		Audio.PostEvent( "Flying_Bomb_Exploded", base.gameObject );
		bombGafRenderer.enabled = false;
		ShadowController.shadow.gameObject.SetActive( false );
		reticuleFadeOut.Restart( true );
		Explosion.gameObject.SetActive( true );
		Explosion.Play( ExplodeAnim.name );
		explosionFollowRoad.FallBack( true );
	}

	private void OnTrigger( string key )
	{
		if( key == "Done" )
		{
			Remove();
		}
	}

	private void Remove()
	{
		// A bomb spawned from the pool goes back to it; any other instance is destroyed.
		if( PoolManager.Pools[ SpawnPoolName ].IsSpawned( base.transform ) == true )
		{
			PoolManager.Pools[ SpawnPoolName ].Despawn( base.transform );
		}
		else
		{
			Object.Destroy( base.gameObject );
		}
	}

	private  void ShowReticule()
	{
		// Runs as the first step of the fade-in, resetting alpha and scale so that every replay
		// starts from the same state.
		reticuleColorMultiplier = new Color( 1f, 1f, 1f, 0f );
		Reticule.transform.localScale = ReticuleScaleMax;
		Reticule.SetActive( true );
	}

	private  Color GetReticuleColorFadeIn()
	{
		return reticuleColorMultiplier;
	}

	private  void SetReticuleColorFadeIn( Color c )
	{
		reticuleColorMultiplier = c;
	}

	private  Color GetReticuleColorFadeOut()
	{
		return reticuleColorMultiplier;
	}

	private  void SetReticuleColorFadeOut( Color c )
	{
		reticuleColorMultiplier = c;
	}

	private  void HideReticule()
	{
		Reticule.SetActive( false );
	}
}
