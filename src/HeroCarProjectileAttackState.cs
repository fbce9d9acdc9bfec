/*
 * Projectile attack for the hero's car that can switch its spawn point between two sources. Each
 * shot spawns a pooled projectile at the current source, converted to world space, and sets it up.
 * It reports a successful move to quests, raises Fired with the current flag and then writes the
 * next source into AttackData.ProjectileSource. CanAttack returns the constructor's interrupt
 * flag, and the state never re-enters.
 */
using BELTENIX.Driving;
using BELTENIX.Quests;
using System;
using UnityEngine;

public class HeroCarProjectileAttackState : ProjectileAttackState<HeroCar, HeroProjectileAttackData>
{
    public Action<bool> Fired;

    private Vector2 projectileSourceMain;
    private Vector2 projectileSourceAlternate;

    private bool canBeInterruptedByAnotherAttack;
    private bool firedMainLast;

    public HeroCarProjectileAttackState(HeroCar owner, HeroProjectileAttackData attackData, Vector2 alternateProjectileSource, bool canBeInterruptedByAnotherAttack, bool lastShotTopSpawn = false) : base(owner, attackData)
    {
        // The pool's dontDestroyOnLoad flag is set so it persists across scene loads.
        this.spawnPool.dontDestroyOnLoad = true;
        // The main source is captured here because later shots overwrite
        // AttackData.ProjectileSource.
        projectileSourceMain = attackData.ProjectileSource;
        projectileSourceAlternate = alternateProjectileSource;
        this.canBeInterruptedByAnotherAttack = canBeInterruptedByAnotherAttack;
        firedMainLast = lastShotTopSpawn;
    }

    public override bool CanAttack()
    {
        return canBeInterruptedByAnotherAttack;
    }

    public override bool CanReEnter()
    {
        return false;
    }    

    protected override void ShootProjectile(Vector2 direction)
    {
        var projectile = this.spawnPool.Spawn(
            this.AttackData.Projectile.transform,
            Owner.transform.TransformPoint(this.AttackData.ProjectileSource),
            Quaternion.identity).GetComponent<BaseProjectile>();
        projectile.Setup(this.Owner.gameObject, direction, Damage,
            AttackData.DamageType, AttackData.ImpactSound, this.AttackData.KnockbackForce, AttackData.HeroAttackType);

        BELTENIX.Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.SuccessfulMove, this.AttackData.HeroAttackType.ToString());

        // Fired gets the flag's value before it toggles.
        if (Fired != null)
            Fired(firedMainLast);
        // The alternate is chosen only when the flag was true. So lastShotTopSpawn true gives
        // main, alternate, main, while false gives main, main, then alternates.
        AttackData.ProjectileSource = (firedMainLast) ? projectileSourceAlternate : projectileSourceMain;
        firedMainLast = !firedMainLast;
    }
}
