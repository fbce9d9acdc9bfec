/*
 * Hero melee attack with NPC interaction, auto-targeting, projectile reflection and super effects.
 * Enter first tries an NPC interaction and ends the state if one happens. Otherwise it may snap
 * the hero to the nearest facing damageable that is out of reach and keep it as a guaranteed hit.
 * Each damage trigger reflects turret projectiles in the hit box, hurts the guaranteed target
 * directly, runs the normal hit-box damage with that target in ignoreSet, and reports the total to
 * the hero.
 */
using System.Linq;
using UnityEngine;

public class HeroMeleeAttackState : MeleeAttackState<Hero, HeroMeleeAttackData>
{
    public HeroMeleeAttackState(Hero hero, HeroMeleeAttackData attackData) : base(hero, attackData)
    {
    }

    private static readonly int PROJECTILE_MASK = LayerMask.GetMask("Projectiles");

    private const int MAX_REFLECT_HITS = 20;

    /// <summary>
    /// Shared by every instance and holds at most 20 overlaps; OverlapAreaNonAlloc drops any beyond
    /// that.
    /// </summary>
    private static Collider2D[] reflectHits = new Collider2D[MAX_REFLECT_HITS];

    /// <summary>
    /// Reset on every enter and set only when the snap succeeds.
    /// </summary>
    private IDamageable guaranteedHitTarget;
    
    private bool ShouldPlaySuperEffect()
    {
        // Needs at least one non-null prefab in SuperEffects.
        return Owner.Super.IsSuperModeActive && AttackData.SuperEffects.Where(e => e != null).Count() > 0;
    }

    protected override void OnEnter()
    {
        guaranteedHitTarget = null;
        bool didInteract = Owner.TryInteractingWithNPC();

        if (didInteract)
        {
            this.Done();
        }
        else
        {
            // Auto-targeting runs only when both ranges are positive.
            if (AttackData.AutoTargetRangeX > 0f && AttackData.AutoTargetRangeY > 0f)
            {
                var nearestDamageable = GameUtil.FindClosestFacingDamageable(this.Owner.gameObject,
                    AttackData.DamageType, AttackData.AutoTargetRangeX, AttackData.AutoTargetRangeY, AttackData.IsBackwards);
                var nearestEntity = nearestDamageable != null
                    ? nearestDamageable.gameObject.GetComponent<Entity>()
                    : null;
                // A target already touching the hit bounds is left to the normal hit-box pass; a
                // snap counts only when SnapToTarget returns true.
                if (nearestEntity != null && 
                    !nearestEntity.DamageCollider.bounds.IntersectsXY(GetFacingHitBounds()) && 
                    Owner.SnapToTarget(nearestEntity, CurrentAttackAnimationData.ContactPoint))
                {
                    guaranteedHitTarget = nearestDamageable;
                }
            }

            base.OnEnter();
            
            if (AttackData.PlaySuperEffectOnEnter)
            {
                TryPlaySuperEffect();
            }
        }
    }

    private void TryPlaySuperEffect()
    {
        if (ShouldPlaySuperEffect())
        {
            var effects = AttackData.SuperEffects.Where(e => e != null);
            foreach (var effectPrefab in effects)
            {
                var effect = Object.Instantiate(effectPrefab);
                
                // The impact point is a local offset; its x is mirrored together with the effect's
                // scale under the same XOR as the dash effect.
                var localPosition = CurrentAttackAnimationData.ImpactEffectPoint.XY0();
                if (AttackData.IsBackwards ^ !Owner.IsFacingRight())
                {
                    localPosition.x *= -1f;
                    
                    var scale = effect.transform.localScale;
                    scale.x *= -1f;
                    effect.transform.localScale = scale;
                }

                var position = Owner.transform.position;
                position += localPosition;
                position.z = 0f;
                effect.transform.position = position;
                effect.transform.SetParent(Owner.transform);
            }
        }
    }

    protected override int DamageOnce()
    {
        int damageDealt = 0;
        ignoreSet.Clear();
        TryReflectProjectiles();
        // Adds the Super flag while super mode is active.
        var attackType = AttackData.HeroAttackType | (Owner.Super.IsSuperModeActive ? Hero.AttackType.Super : Hero.AttackType.None);
        if (guaranteedHitTarget != null)
        {
            damageDealt += guaranteedHitTarget.Hurt(
                Owner.gameObject, Damage, AttackData.DamageType,
                AttackData.ImpactSound, attackType, AttackData.KnockbackForce, false, true);

            // ignoreSet, cleared above, then holds only this target when DealDamage runs.
            ignoreSet.Add(guaranteedHitTarget.gameObject);
        }
        damageDealt += DealDamage(attackType);

        Owner.NotifyDamageDealt(damageDealt);

        // Impact effects play on any damage, or always when the data does not require damage.
        if (damageDealt > 0 || !AttackData.EffectRequiresDamage)
        {
            TryPlayImpactEffects();
        }

        return damageDealt;
    }

    protected override int DealDamage( Hero.AttackType heroAttackType)
    {
        var damageDealt = base.DealDamage(heroAttackType);
        if (damageDealt > 0)
        {
            // Quest progress counts only hits that dealt damage, keyed by the attack type's
            // string, including any Super flag.
            BELTENIX.Gameplay.Instance.Quests.NotifyProgress(this, BELTENIX.Quests.QuestEventType.SuccessfulMove, heroAttackType.ToString());
        }

        return damageDealt;
    }

    private void TryReflectProjectiles()
    {
        var bounds = CurrentAttackAnimationData.GetFacingHitBounds(
            Owner.transform.position,
            Owner.transform.localScale.x < 0f);

        Physics2D.OverlapAreaNonAlloc(
            bounds.min, bounds.max,
            reflectHits, PROJECTILE_MASK);

        // Entries are filled from the start, and the buffer is cleared after each use, so the
        // first null ends the results.
        foreach (var reflectHit in reflectHits)
        {
            if (reflectHit == null)
            {
                break;
            }

            // Only turret shots reflect; the hero's own shots share the projectile layer.
            var projectile = reflectHit.GetComponent<TurretProjectile>();
            if (projectile != null)
                projectile.Reflect(Owner.gameObject);
        }

        // Clears the buffer so the next call's null check works and no colliders stay referenced.
        System.Array.Clear(reflectHits, 0, reflectHits.Length);
    }

    public override void OnAnimationTrigger(string key)
    {
        // The base handles the key first; "SuperEffect" also spawns the super effects.
        base.OnAnimationTrigger(key);

        if (key == "SuperEffect")
        {
            TryPlaySuperEffect();
        }
    }
}
