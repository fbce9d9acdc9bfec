/*
 * Fires a stationary beam from the spawn point out to Distance along the direction, lasting
 * Duration seconds. Its width ramps up over GrowShrinkTime, holds, and then ramps back down. On a
 * timer it damages targets with a line cast or box cast. At Duration it spawns StopEffect and
 * despawns itself to the pool. ignoreSet stops a target from being hit twice, unless DamageRepeats
 * clears the set after each tick.
 */
using System.Collections.Generic;
using BELTENIX;
using BELTENIX.Effects;
using PathologicalGames;
using UnityEngine;

public class DamageBeam : BaseProjectile
{
	public float Duration = 1f;

	public bool DamageRepeats = true;

	public float DamageTick = 0.3f;

	public float Distance = 100f;

	public GameObject StopEffect;

	public float GrowShrinkTime = 0.25f;

	public float FinalBeamWidth = 0.65f;

	/// <summary>
	/// Zero selects a line cast. Any other value selects a box of this height.
	/// </summary>
	public float DamageThickness;

	/// <summary>
	/// The delay before the first hit. At zero, the first Update after Setup deals damage.
	/// </summary>
	public float DamageFirstTick;

	public override string SpawnPoolName
	{
		get { return "HeroProjectiles"; }
	}

	protected HashSet<GameObject> ignoreSet = new HashSet<GameObject>();

	private Vector2 tailPosition;
	private Vector2 headPosition;
	private BeamEffect effect;
	private float damageTimer;

	public override void Preload( SpawnPool spawnPool )
	{
		base.Preload( spawnPool );
		if( StopEffect != null )
		{
			// Registers StopEffect with the same pool and preloads one instance, so the spawn in
			// Update draws from the pool.
			PrefabPool prefabPool = new PrefabPool( StopEffect.transform );
			prefabPool.preloadAmount = 1;
			spawnPool.CreatePrefabPool( prefabPool );
		}
	}

	public override void Setup( GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType )
	{
		base.Setup( shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType );
		tailPosition = transform.position;
		// The end points are fixed at Setup, so the beam does not follow the shooter afterwards.
		headPosition = tailPosition + direction * Distance;
		rigidbody2D.velocity = Vector2.zero;
		damageTimer = DamageFirstTick;
		ignoreSet.Clear();
		if( effect == null )
		{
			effect = GetComponentInChildren<BeamEffect>();
		}
		if( effect != null )
		{
			// Mirrors the effect's x offset onto the side the beam fires toward.
			if( Mathf.Sign( effect.transform.localPosition.x ) != Mathf.Sign( direction.x ) )
			{
				Vector3 localPosition = effect.transform.localPosition;
				localPosition.x = - localPosition.x;
				effect.transform.localPosition = localPosition;
			}
			effect.BeamStart = Vector2.zero;
			effect.BeamEnd = headPosition - tailPosition;
			effect.Width = 0f;
			effect.Build();
		}
	}

	protected override void Update()
	{
		base.Update();
		if( effect != null )
		{
			if( elapsed < GrowShrinkTime )
			{
				// For example, a FinalBeamWidth of 0.65, a GrowShrinkTime of 0.25 and an elapsed
				// time of 0.1 give a width of 0.26.
				effect.Width = FinalBeamWidth * elapsed / GrowShrinkTime;
			}
			else if( elapsed > Duration - GrowShrinkTime )
			{
				// Max keeps the width at zero or more after Duration. For example, a Duration of 1
				// and an elapsed time of 0.9 give 0.65 × 0.1 / 0.25 = 0.26.
				effect.Width = FinalBeamWidth * Mathf.Max( Duration - elapsed, 0f ) / GrowShrinkTime;
			}
			else
			{
				effect.Width = FinalBeamWidth;
			}
		}
		if( elapsed >= Duration )
		{
			if( StopEffect != null && effect != null )
			{
				PoolManager.Pools[SpawnPoolName].Spawn( StopEffect, effect.transform.position, Quaternion.Euler( 0f, 0f, direction.ToAngleDegrees() ) );
			}
			// Returns right after despawning, so no damage is dealt in the final frame.
			PoolManager.Pools[SpawnPoolName].Despawn( transform );
			return;
		}
		if( damageTimer <= 0f )
		{
			if( DamageThickness == 0f )
			{
				GameUtil.LinecastDamageXY( shooter, tailPosition, headPosition, damage, damageType, impactSound, heroAttackType, knockbackForce, ignoreSet );
			}
			else
			{
				Vector2 center = ( tailPosition + headPosition ) * 0.5f;
				// The box width is only the horizontal span between the end points. Its height is
				// DamageThickness.
				Vector2 size = new Vector2( Mathf.Abs( tailPosition.x - headPosition.x ), DamageThickness );
				Bounds bounds = new Bounds( center, size );
				RenderUtil.DrawDebugBoundsXY( bounds, 0.25f );
				GameUtil.BoxcastDamageXY( shooter, bounds, damage, damageType, impactSound, heroAttackType, knockbackForce, ignoreSet );
			}
			// The timer counts down only in frames without a hit, so the tick frame itself is not
			// subtracted.
			damageTimer = DamageTick;
			if( DamageRepeats == true )
			{
				// Clearing the set lets the same targets be hit on the next tick. Without it, each
				// target is hit at most once per beam.
				ignoreSet.Clear();
			}
		}
		else
		{
			damageTimer -= Time.deltaTime;
		}
	}
}
