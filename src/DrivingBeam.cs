using BELTENIX.Driving;
using PathologicalGames;
using UnityEngine;

public class DrivingBeam : DamageBeam
{
	public override string SpawnPoolName
	{
		get
		{
			return DrivingProjectile.SPAWN_POOL_DRIVING;
		}
	}

	private Truck shooterTruck;

	/// <summary>
	/// Ties the beam's life to the truck that fired it when the shooter has a Truck.
	/// </summary>
	public override void Setup( GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType )
	{
		base.Setup( shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType );
		shooterTruck = shooter.GetComponent<Truck>();
		if( shooterTruck != null )
		{
			shooterTruck.OnDeath += Despawn;
		}
	}

	private void Despawn()
	{
		// Unsubscribes first so a pooled beam is not despawned again by a later death of the same
		// truck.
		shooterTruck.OnDeath -= Despawn;
		PoolManager.Pools[SpawnPoolName].Despawn( transform );
	}

	// Sent by the pool; a beam that ended on its own must not stay tied to the truck either.
	private void OnDespawned()
	{
		if( shooterTruck != null )
		{
			shooterTruck.OnDeath -= Despawn;
		}
	}
}
