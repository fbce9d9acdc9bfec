/*
 * Creates a new Projectile each time a child animation raises the "Shoot" trigger, configured from
 * the inspector fields. It also forwards the animation's sound events to Audio.
 */
using UnityEngine;

public class ProjectileShooter : MonoBehaviour
{
	public BaseProjectile Projectile;

	public Vector2 Direction;

	public int Damage;

	public DamageType DamageType;

	public ImpactSound ImpactSound;

	public float KnockbackForce;

	public Hero.AttackType AttackType;

	public float OffsetX;

	void Awake()
	{
		AnimationTriggerHandler animationTriggerHandler = GetComponentInChildren<AnimationTriggerHandler>();
		animationTriggerHandler.OnTrigger += OnTrigger;
		animationTriggerHandler.OnPostSoundEvent += OnPostSoundEvent;
	}

	void OnTrigger( string key )
	{
		if( key == "Shoot" )
		{
			Shoot();
		}
	}

	void Shoot()
	{
		// A new instance is created each shot, not taken from a pool. The offset applies only
		// along x and does not depend on Direction.
		BaseProjectile projectile = Instantiate( Projectile, transform.position + new Vector3( OffsetX, 0f, 0f ), Quaternion.identity ) as BaseProjectile;
		projectile.Setup( gameObject, Direction, Damage, DamageType, ImpactSound, KnockbackForce, AttackType );
	}

	void OnPostSoundEvent( string key )
	{
		Audio.PostEvent( key, gameObject );
	}
}
