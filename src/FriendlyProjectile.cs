/*
 * Makes a SimpleProjectile that also ignores the hero and plays ExplodeSoundKey just before
 * exploding.
 */
using BELTENIX;
using UnityEngine;

public class FriendlyProjectile : SimpleProjectile
{
	public string ExplodeSoundKey;

	public override void Setup( GameObject shooter, Vector2 direction, int damage, DamageType damageType, ImpactSound impactSound, float knockbackForce, Hero.AttackType heroAttackType )
	{
		base.Setup( shooter, direction, damage, damageType, impactSound, knockbackForce, heroAttackType );
		// The hero is added after base.Setup, which clears ignoreSet, so the hero entry survives.
		ignoreSet.Add( Gameplay.Instance.Hero.gameObject );
	}

	protected override void Explode()
	{
		Audio.PostEvent( ExplodeSoundKey );
		base.Explode();
	}
}
