/*
 * Flies a rocket along a simulated vertical arc. Each frame gravity changes the vertical speed,
 * the height follows, and the shadow height and tilt are updated to match. The rocket may explode
 * only when the base condition holds and its height is at or below MaxExplosionHeight, and it
 * explodes by itself when its height reaches zero. Explode shifts the visual by ExplosionOffset,
 * levels it, plays a sound, shakes the camera and hides the shadow.
 */
using BELTENIX;
using BELTENIX.Driving;
using UnityEngine;

[ RequireComponent( typeof( FollowRoad ) ), RequireComponent( typeof( CircleCollider2D ) ) ]
public class CarRocketProjectile : DrivingProjectile
{
	public float InitialHeight;

	public float InitialSpeedY;

	public float MaxExplosionHeight;

	/// <summary>
	/// Added to speedY every second. The height reaches zero only once this has made speedY
	/// negative.
	/// </summary>
	public float Gravity;

	public Vector2 ExplosionOffset;

	private float height;

	private float speedY;

	private ShadowController shadowController;

	private Shadow shadow;

	/// <summary>
	/// Captured in Awake so that Setup can undo the shift by ExplosionOffset.
	/// </summary>
	private Vector2 shadowControllerOffset;

	private FollowRoad followRoad;

	protected override void Awake()
	{
		base.Awake();
		shadowController = GetComponentInChildren<ShadowController>();
		shadow = GetComponentInChildren<Shadow>();
		followRoad = GetComponent<FollowRoad>();
		shadowControllerOffset = shadowController.transform.localPosition;
	}

	public override void Setup( GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType )
	{
		base.Setup( shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType );
		height = InitialHeight;
		speedY = InitialSpeedY;
		// Without this reset, every pooled reuse would keep the previous explosion's offset.
		shadowController.transform.localPosition = shadowControllerOffset;
		shadow.gameObject.SetActive( true );
		followRoad.ResetFallBack();
	}

	protected override bool CanExplode()
	{
		// While it is above MaxExplosionHeight, the rocket passes over targets without exploding.
		return base.CanExplode() == true && height <= MaxExplosionHeight;
	}

	protected override void Update()
	{
		base.Update();
		if( hasExploded == false )
		{
			// The speed is updated before the height, so the new speed moves the rocket in this
			// same frame.
			speedY += Gravity * Time.deltaTime;
			height += speedY * Time.deltaTime;
			shadowController.ShadowHeight = height;
			// The tilt comes from vertical against horizontal speed. For example, speedY -2 with
			// Speed 2 gives -45°.
			float angle = Mathf.Atan2( speedY, Speed ) * Mathf.Rad2Deg;
			shadowController.transform.rotation = Quaternion.Euler( 0f, 0f, angle );
			if( height <= 0f )
			{
				Explode();
			}
		}
	}

	protected override void Explode()
	{
		shadowController.transform.localPosition += ExplosionOffset.XY0();
		shadowController.transform.rotation = Quaternion.identity;
		base.Explode();
		Audio.PostEvent( "KO_Buggy_Rocket_Explosion", base.gameObject );
		Gameplay.Instance.CameraController.Shake( 2f * CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f );
		shadow.gameObject.SetActive( false );
		followRoad.FallBack( false );
	}
}
