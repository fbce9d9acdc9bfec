/*
 * Deals melee damage by boxcasting the current attack animation's facing hit bounds, driven by
 * animation triggers. The "Damage" trigger hits once and may spawn impact effects. "DamageStart"
 * and "DamageEnd" open and close a window in which every update casts again. ignoreSet goes to
 * each boxcast and is cleared only when a single hit or a new window starts, so its contents carry
 * across the updates of one window.
 */
using System.Collections.Generic;
using System.Linq;
using BELTENIX;
using UnityEngine;

public class MeleeAttackState<EntityType, DataType> : AttackState<EntityType, DataType>, IEntityState, IMeleeAttackState
    where EntityType : Entity
    where DataType : MeleeAttackData
{
    protected HashSet<GameObject> ignoreSet = new HashSet<GameObject>();
    /// <summary>
    /// True only between the DamageStart and DamageEnd triggers, and reset on exit so that a window
    /// never outlives the state.
    /// </summary>
    private bool isMultiFrame;

    public MeleeAttackState(EntityType owner, DataType attackData) : base(owner, attackData)
    {

    }

    public DamageType DamageType
    {
        get
        {
            return AttackData.DamageType;
        }
    }

    protected override void OnExit()
    {
        base.OnExit();

        isMultiFrame = false;
    }

    public override void OnAnimationTrigger(string key)
    {
        switch (key)
        {
            case "Damage":
                DamageOnce();
                break;

            case "DamageStart":
                DamageStart();
                break;

            case "DamageEnd":
                DamageEnd();
                break;

            default:
                base.OnAnimationTrigger(key);
                break;
        }
    }

    public virtual Bounds GetFacingHitBounds()
    {
        return CurrentAttackAnimationData.GetFacingHitBounds(Owner.transform.position, Owner.transform.localScale.x < 0f);
    }

    public virtual Vector2 GetAttackTargetLocation()
    {
       Vector2 contactPoint = CurrentAttackAnimationData.ContactPoint;
       Vector2 target = Gameplay.Instance.EnemyTarget.transform.position;
       // A horizontal gap of exactly zero counts as -1. With the target at (5, 0), the owner at x
       // 2 and a contact point of (1.5, 0.5), direction is 1 and the result is (3.5, -0.5).
       float direction = (target.x - Owner.transform.position.x > 0) ? 1 : -1;
       contactPoint.x *= direction;
       return target - contactPoint;
    } 

    protected override void OnUpdate()
    {
        base.OnUpdate();

        if (isMultiFrame)
        {
            // Multi-frame hits pass no hero attack type.
            DealDamage(Hero.AttackType.None);
        }
    }

    protected virtual int DealDamage(Hero.AttackType heroAttackType)
    {
        Bounds hitBounds = CurrentAttackAnimationData.GetFacingHitBounds(Owner.transform.position, Owner.transform.localScale.x < 0f);
        // Draws the hit box so it can be seen while debugging; it has no effect on the damage
        // result.
        RenderUtil.DrawDebugBoundsXY(hitBounds, 0.25f);

        return GameUtil.BoxcastDamageXY(Owner.gameObject, hitBounds, Damage, AttackData.DamageType, AttackData.ImpactSound,
                heroAttackType, AttackData.KnockbackForce, ignoreSet);
    }

    protected virtual int DamageOnce()
    {
        ignoreSet.Clear();
        int damageDealt = DealDamage(Hero.AttackType.None);

        // Effects play on a hit that dealt damage, or on any hit when the data doesn't require
        // damage.
        if (damageDealt > 0 || !AttackData.EffectRequiresDamage)
        {
            TryPlayImpactEffects();
        }

        return damageDealt;
    }

    protected virtual void TryPlayImpactEffects()
    {
        foreach (GameObject effect in AttackData.Effects.Where(e => e != null))
        {
            GameObject instance = GameObject.Instantiate(effect);
            Vector3 impactOffset = CurrentAttackAnimationData.ImpactEffectPoint.XY0();
            // The offset and scale mirror when exactly one condition holds. A backwards attack
            // while facing left therefore keeps the unmirrored offset.
            if(AttackData.IsBackwards ^ !Owner.IsFacingRight())
            {
                impactOffset.x *= -1;

                Vector3 impactScale = instance.transform.localScale;
                impactScale.x *= -1;
                instance.transform.localScale = impactScale;
            }
            Vector3 impactPosition = Owner.transform.position + impactOffset;
            // Flattening z keeps the effect on the gameplay plane whatever the owner's depth.
            impactPosition.z = 0;
            instance.transform.position = impactPosition;
            // Parenting after positioning keeps the world position just set and lets the effect
            // follow the owner.
            instance.transform.SetParent(Owner.transform);
        }
    }

    protected void DamageStart()
    {
        isMultiFrame = true;
        ignoreSet.Clear();
    }

    protected void DamageEnd()
    {
        isMultiFrame = false;
    }
}
