/*
 * Adapts TurretProjectile for driving. It uses the driving pool, pauses under the Quest flag, and
 * is removed on timeout without exploding. When it does explode, it deals area damage over its
 * collider's bounds.
 */
using BELTENIX;
using UnityEngine;

public class DrivingProjectile : TurretProjectile
{
	public const string SPAWN_POOL_DRIVING = "DrivingProjectiles";

	public override string SpawnPoolName
	{
		get {
			return SPAWN_POOL_DRIVING;
		}
	}

	public override PauseFlags PauseFlags
	{
		get {
			return PauseFlags.Quest;
		}
	}

	protected override void TimedOut()
	{
		// Timing out removes the projectile without the area damage that Explode deals.
		Remove();
	}

	protected override void Explode()
	{
		base.Explode();
		// The projectile itself is passed as the damage source, and the cast uses its collider's
		// current bounds.
		GameUtil.BoxcastDamageXY( base.gameObject,
		                          collider.bounds,
		                          damage,
		                          damageType,
		                          impactSound,
		                          heroAttackType,
		                          knockbackForce,
		                          ignoreSet );
	}
}
