/*
 * Drives interactive comic panels with a touch base class that follows one finger inside its
 * collider and has rotate, slide and translate variants. The same code adds projectiles, a
 * particle sorting helper, a trigger that opens a comic and a bubble tail target. ComicMovable
 * listens to TouchController only between Show and Hide, and subclasses react through the Valid
 * hooks with points in their own local space.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace BELTENIX.UI.Comics
{
[RequireComponent(typeof(Collider2D))]
public abstract class ComicMovable : MonoBehaviour
{
	public string TouchDownSoundEvent;
	public string TouchUpSoundEvent;
	protected Collider2D touchBox;
	/// <summary>
	/// ID of the one touch being followed; while it is set, further touches are ignored until that
	/// touch ends.
	/// </summary>
	protected int? touchId;
	
	protected virtual void Awake()
	{
		touchBox = GetComponent<Collider2D>();
		enabled = false;
	}
	
	private void OnDestroy()
	{
		// Unsubscribes from TouchController's events so they stop calling into this destroyed
		// object.
		Hide();
	}
	
	public virtual void Show()
	{
		TouchController.Instance.OnTouchBegan += TouchBegan;
		TouchController.Instance.OnTouchMoved += TouchMoved;
		TouchController.Instance.OnTouchEnded += TouchEnded;
		enabled = true;
	}
	
	public virtual void Hide()
	{
		enabled = false;
		// The tracked touch's end is no longer heard
		touchId = null;
		TouchController.Instance.OnTouchBegan -= TouchBegan;
		TouchController.Instance.OnTouchMoved -= TouchMoved;
		TouchController.Instance.OnTouchEnded -= TouchEnded;
	}
	
	private void TouchBegan(TouchInfo touchInfo)
	{
		if (touchId != null) return;
		
		Vector2 localPoint = SceneUtil.PositionInSpace(touchInfo.PositionUnits, true, transform);
		
		// The local point is turned back into world space for the collider hit test, and a touch
		// that starts outside is never tracked.
		if (touchBox.OverlapPoint(touchBox.transform.TransformPoint(localPoint)))
		{
			touchId = touchInfo.ID;
			OnTouchBeganValid(localPoint);
		}
	}
	
	protected virtual void OnTouchBeganValid(Vector2 localPoint)
	{
		if (! string.IsNullOrEmpty(TouchDownSoundEvent))
		{
			Audio.PostEvent(TouchDownSoundEvent);
		}
	}
	
	private void TouchMoved(TouchInfo touchInfo)
	{
		if (touchId == null || touchInfo.ID != touchId.Value) return;

		Vector2 localPoint = SceneUtil.PositionInSpace(touchInfo.PositionUnits, true, transform);
		
		OnTouchMovedValid(localPoint);
	}
	
	protected virtual void OnTouchMovedValid(Vector2 localPoint)
	{
		
	}
	
	private void TouchEnded(TouchInfo touchInfo)
	{
		if (touchId == null || touchInfo.ID != touchId.Value) return;
		
		if (! string.IsNullOrEmpty(TouchUpSoundEvent))
		{
			Audio.PostEvent(TouchUpSoundEvent);
		}
		
		touchId = null;
	}
}

public class ComicParticleSystem : MonoBehaviour
{
	public string SortingLayer = "UI";

	private void Awake()
	{
		ParticleSystem particleSystem = GetComponent<ParticleSystem>();
		if (particleSystem != null)
		{
			// Puts the particle renderer on the named sorting layer so it draws in order with UI
			// sprites; without a ParticleSystem nothing changes.
			particleSystem.GetComponent<Renderer>().sortingLayerName = SortingLayer;
		}
	}
}

[RequireComponent(typeof(Rigidbody2D))]
public class ComicProjectile : MonoBehaviour
{
	[FormerlySerializedAs("Velocity")]
	public float InitialVelocity = 400f;
	public float MaxVelocity = 1000f;
	public GameObject SpawnOnHit;
	public bool DestroyAfterTimeout = true;
	public float Timeout = 5f;

	private new Rigidbody2D rigidbody2D;
	
	private void Awake()
	{
		rigidbody2D = GetComponent<Rigidbody2D>();

		// Velocity is set along local right before the rotation is reset, so the spawn rotation
		// sets the flight direction while the object is drawn unrotated.
		SetVelocityLocal(InitialVelocity * Vector2.right);
		transform.rotation = Quaternion.identity;

		if (DestroyAfterTimeout)
		{
			Destroy(gameObject, Timeout);
		}
	}
	
	private void SetVelocityLocal(Vector2 velocity)
	{
		rigidbody2D.velocity = transform.TransformVector(velocity);
	}
	
	private Vector2 GetVelocityLocal()
	{
		return transform.InverseTransformVector(rigidbody2D.velocity);
	}
	
	private void FixedUpdate()
	{
		// Caps speed every physics step; with MaxVelocity 1000, a local velocity of (1200, 0)
		// becomes (1000, 0) and keeps its direction.
		SetVelocityLocal(Vector2.ClampMagnitude(GetVelocityLocal(), MaxVelocity));
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		if (SpawnOnHit != null)
		{
			GameObject spawnedObject = Instantiate(SpawnOnHit, transform.position, Quaternion.identity);
			// The effect is parented beside the projectile with unit local scale, and the
			// projectile itself is not removed on hit.
			spawnedObject.transform.SetParent(transform.parent);
			spawnedObject.transform.localScale = Vector3.one;
		}
	}
}

public class ComicRotatable : ComicMovable
{
	private RectTransform rect;
	private float grabAngle;

	protected override void Awake()
	{
		base.Awake();
		rect = GetComponent<RectTransform>();
	}

	protected override void OnTouchBeganValid(Vector2 localPoint)
	{		
		base.OnTouchBeganValid(localPoint);
		
		grabAngle = localPoint.ToAngleDegrees();
	}
	
	protected override void OnTouchMovedValid (Vector2 localPoint)
	{
		base.OnTouchMovedValid (localPoint);
		
		// DeltaAngle gives the shortest signed turn, so grab 350° and finger 10° gives +20.
		// Because the point is in the rotating frame, this turn brings the grab point back under
		// the finger.
		float angle = Mathf.DeltaAngle(grabAngle, localPoint.ToAngleDegrees());
		
		rect.eulerAngles = new Vector3(0, 0, rect.eulerAngles.z + angle);
	}
}

public class ComicSlidable : ComicMovable
{
	public float DistanceOffset { get; private set; }
	public float DistanceMax = 500f;
	public float DecaySpeed = 0.5f;
	public Vector2 Direction;
	public bool IsActive = true;

	private Vector2 startPosition;
	private Vector2 startTouch;

	protected override void Awake()
	{
		base.Awake();
		startPosition = transform.localPosition;
	}

	private void Update()
	{
		if (touchId == null) {
			// While untouched, the offset shrinks by DecaySpeed each frame (by zero if Direction
			// is zero), sliding the piece back toward its start.
			DistanceOffset -= (DecaySpeed * Direction.normalized).magnitude;
			UpdatePosition();
		}
	}

	protected override void OnTouchBeganValid(Vector2 localPoint)
	{		
		base.OnTouchBeganValid(localPoint);
		startTouch = localPoint;
	}
	
	protected override void OnTouchMovedValid (Vector2 localPoint)
	{
		base.OnTouchMovedValid (localPoint);
		
		Vector2 delta = localPoint - startTouch;
		Vector2 projection = Vector3.Project(delta.XY0(), Direction.XY0()).XY();
		// Only the drag along Direction counts, signed by whether it points with or against it;
		// Direction (1,0) and drag (30,40) add +30.
		DistanceOffset += Mathf.Sign(Vector2.Dot(projection, Direction)) * projection.magnitude;
		UpdatePosition();
	}
	
	private void UpdatePosition()
	{
		if (IsActive) {
			// Limits the offset to the range 0 to DistanceMax; an inactive slider is neither
			// clamped nor moved.
			DistanceOffset = Mathf.Clamp(DistanceOffset, 0f, DistanceMax);
			transform.localPosition = startPosition + (DistanceOffset * Direction.normalized);
		}
	}
}

public class ComicTranslatable : ComicMovable
{
	public float MoveSpeed = 10f;
	private Vector2 offset;
	
	private void Update()
	{
		// Moves MoveSpeed units per frame per unit of raw axis input; Update runs only while the
		// component is enabled, between Show and Hide.
		Vector2 input = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
		transform.position += (MoveSpeed * input).XY0();
	}

	protected override void OnTouchBeganValid(Vector2 localPoint)
	{		
		base.OnTouchBeganValid(localPoint);
		offset = localPoint;
	}
	
	protected override void OnTouchMovedValid (Vector2 localPoint)
	{
		base.OnTouchMovedValid (localPoint);

		// Shifting by the finger's distance from the grab point keeps that point under the finger.
		transform.localPosition += (localPoint - offset).XY0();
	}
}

[RequireComponent(typeof(Collider2D))]
public class ComicTrigger : MonoBehaviour
{
	public string ComicKey = "01_SaveEnid_comic";
	
	[SerializeField]
	private Vector3 relativeTargetLocation = Vector3.zero;
	
	private void Reset()
	{
		gameObject.layer = LayerMask.NameToLayer("HeroTrigger");
	}

	private void OnTriggerEnter2D(Collider2D other)
	{
		Gameplay gameplay = Gameplay.Instance;
		Hero hero = gameplay.Hero;
		
		gameplay.CameraController.Mode = CameraMode.FollowTarget;
		gameplay.CameraController.Target = hero.transform;
		
		hero.TransitionState = Hero.TransitionType.Exiting;
		hero.MoveTo(TargetLocation, null);
		
		PauseStack.Instance.Pause(PauseFlags.Comic);
		
		// The close callback resumes the pause taken above, keeping Pause and Resume paired.
		BeltenixGame.Instance.UIStack.Push(ComicKey, o =>
		{
			PauseStack.Instance.Resume();
		}, true, null);
	}

	public Vector3 TargetLocation
	{
		get
		{
			// The target is stored relative to the trigger, so it moves with the trigger; the
			// setter turns a world point back into that offset.
			return transform.position + relativeTargetLocation;
		}
		set
		{
			relativeTargetLocation = value - transform.position;
		}
	}
	
	private void OnDrawGizmos()
	{
		Color oldColor = Gizmos.color;
		Gizmos.color = Color.blue;
		Gizmos.DrawIcon(TargetLocation, "BlueDot.png");
		Gizmos.DrawLine(transform.position, TargetLocation);
		Gizmos.color = oldColor;
	}
}

public class TextBubble : MonoBehaviour
{
	public UnityEngine.UI.Image Tail;
	public Sprite[] TailSprites;
	[FormerlySerializedAs("relativeTailTarget")]
	public Vector3 RelativeTailTarget = new Vector3(0, -2, 0);
	public bool IsTailFlipped;
	
	public Vector3 TailTarget
	{
		get
		{
			return transform.TransformPoint(RelativeTailTarget);
		}
		set
		{
			Vector3 relativeTarget = transform.InverseTransformPoint(value);
			// Differences under 0.01 are ignored, so near-identical writes leave the stored offset
			// unchanged.
			if (!relativeTarget.FuzzyEquals(RelativeTailTarget, 0.01f))
			{
				RelativeTailTarget = relativeTarget;
			}
		}
	}
}
} // BELTENIX.UI.Comics
