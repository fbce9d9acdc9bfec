/*
 * Hero version of the projectile attack. Its constructor moves the shared spawn pool under the
 * gameplay object. Each shot is tagged with the hero attack type and reported to quests as a
 * successful move.
 */
using UnityEngine;

public class HeroProjectileAttackState : ProjectileAttackState<Hero, HeroProjectileAttackData> {
    public HeroProjectileAttackState(Hero owner, HeroProjectileAttackData attackData)
        : base(owner, attackData) {
        spawnPool.transform.SetParent(BELTENIX.Gameplay.Instance.transform);
    }

    protected override void ShootProjectile(Vector2 direction) {
        // The Super flag is ORed in only while super mode is active; unlike the base version, no
        // shoot sound is posted here.
        Hero.AttackType attackType = AttackData.HeroAttackType | (Owner.Super.IsSuperModeActive ? Hero.AttackType.Super : 0);
        BaseProjectile projectile = spawnPool.Spawn(AttackData.Projectile.transform, Owner.transform.TransformPoint(AttackData.ProjectileSource), Quaternion.identity).GetComponent<BaseProjectile>();
        projectile.Setup(Owner.gameObject, direction, Damage, AttackData.DamageType, AttackData.ImpactSound, AttackData.KnockbackForce, attackType);
        BELTENIX.Gameplay.Instance.Quests.NotifyProgress(this, BELTENIX.Quests.QuestEventType.SuccessfulMove, AttackData.HeroAttackType.ToString());
    }
}
