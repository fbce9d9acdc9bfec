/*
 * Fires a bomber's projectile: it plays the shoot sound if one is set, spawns the projectile from
 * the pool at the source offset converted to world space, then passes it the bomber and attack
 * data.
 */
using UnityEngine;
using BELTENIX.Driving;

public class BomberProjectileAttackState : ProjectileAttackState
{
    public BomberProjectileAttackState(Bomber owner, ProjectileAttackData attackData)
        : base(owner, attackData)
    {

    }

    /// <summary>
    /// The owner cast to Bomber, or null if the owner is another type.
    /// </summary>
    Bomber bomber { get { return Owner as Bomber; } }

    protected override void ShootProjectile(Vector2 direction)
    {
        if( !string.IsNullOrEmpty( AttackData.ShootSoundKey ) )
            Owner.PostSoundEventWithPrefix( AttackData.ShootSoundKey );

        BaseProjectile projectile = spawnPool.Spawn(AttackData.Projectile.transform,
            Owner.transform.TransformPoint(AttackData.ProjectileSource),
            Quaternion.identity).GetComponent<BaseProjectile>();

        // Setup is declared on BomberProjectile, so the spawned projectile is cast to it first.
        BomberProjectile bomberProjectile = projectile as BomberProjectile;

        bomberProjectile.Setup(bomber, AttackData);
    }
}
