using UnityEngine;
using DG.Tweening;
using System;
using BELTENIX.Depth;
using BELTENIX.Steering;

/// <summary>
/// Plays one clip and finishes when the timer runs out. Re-entering restarts it, so repeated
/// flinches or blocks replay the clip.
/// </summary>
public class AnimationState : EntityState<Entity>
{
    // Animation properties.
    public AnimationClip Animation;
    public float Duration;
    bool canUpdateAI;
    bool canAttack;

    public AnimationState(Entity entity, AnimationClip animation, float duration = 0, bool canUpdateAI = false, bool canAttack = false) : base(entity)
    {
        this.Animation = animation;
        this.Duration = duration;
        this.canUpdateAI = canUpdateAI;
        this.canAttack = canAttack;
    }
    public override bool CanUpdateAI()
    {
        return canUpdateAI;
    }
    public override bool CanAttack()
    {
        return canAttack;
    }
    public override bool CanReEnter()
    {
        return true;
    }
    protected override void OnEnter()
    {
        base.OnEnter();
        TryPlayAnimation(Animation, true);
        // Duration only lengthens the timer, never shortens it. With a 0 duration, the length
        // comes from what base.OnEnter or TryPlayAnimation set.
        stateTimer = Mathf.Max(stateTimer, Duration);
    }
    protected override void OnTimerDone()
    {
        base.OnTimerDone();
        Done();
    }
    public override bool IsValidTarget(DamageType damageType)
    {
        return true;
    }
}

/// <summary>
/// Steps through anticipate, hold, attack and recover. Each phase without a clip skips to the next,
/// and each phase's timer expiry advances to the next.
/// </summary>
public class AttackState<EntityType, DataType> : EntityState<EntityType> where EntityType : Entity where DataType : AttackData
{
    // CLARIFICATION ON THE FIELD "stateTimer" Inherited from the parent class EntityState<Entity>
    // 1. this field serves to play all the animations, and ANTICIPATEHOLD.AnticipationTime
    // 2. and, this field als serves to play all the animationS WITHOUT claiming the animation
    // 3. FUTURE BUG alert: if we want to play the ANTICIPATEHOLD.AnticipationTime without claiming
    // the animation, we will get some problem

    public DataType AttackData
    {
        get;
        private set;
    }

    // Check the current data's AnimationDataList to determine what animations to use.
    protected enum State
    {
        Anticipating,
        Holding,
        Attacking,
        Recovering
    }

    private int animationDataIndex;
    protected State state;

    public event System.Action OnAnticipation;
    public event System.Action OnHoldAnticipation;
    public event System.Action OnAttack;

    public AttackAnimationData CurrentAttackAnimationData
    {
        get
        {
            // animationDataIndex advances on every exit, so consecutive entries cycle through the
            // list.
            return AttackData.AnimationDataList[animationDataIndex];
        }
    }
    public int Damage
    {
        get
        {
            return Owner.GetAttackDamage(AttackData);
        }
    }

    public AttackState(EntityType owner, DataType attackData) : base(owner)
    {
        this.AttackData = attackData;
    }
    public override bool CanEnter()
    {
        return Owner.CanAttack();
    }
    protected override void OnEnter()
    {
        base.OnEnter();

        // Picks the first phase that has a clip. With no clips at all, the state finishes
        // immediately.
        AttackAnimationData data = CurrentAttackAnimationData;
        // First transition.
        if (data.Anticipation != null)
            Anticipate();
        else if (data.AnticipationHold != null)
            HoldAnticipation();
        else if (data.Attack != null)
            Attack();
        else
        {
            // Error out!
            Debug.LogWarning("AttackState has no animations!");
            Done();
        }
    }
    public override bool IsValidTarget(DamageType damageType)
    {
        return true;
    }

    public override bool CanUpdateAI()
    {
        return true;
    }
    protected override void OnTimerDone()
    {
        base.OnTimerDone();
        switch (state)
        {
            case State.Anticipating:
                HoldAnticipation();
                break;
            case State.Holding:
                Attack();
                break;
            case State.Attacking:
                Recover();
                break;
            case State.Recovering:
                Done();
                break;
        }
    }
    protected virtual void Anticipate()
    {
        if (CurrentAttackAnimationData.Anticipation != null)
        {
            // Transition to the anticipation state.
            this.state = State.Anticipating;
            TryPlayAnimationAndSound(CurrentAttackAnimationData.Anticipation, CurrentAttackAnimationData.AnticipationSoundKey);                        // We want to run this animation at a normal speed, so the duration is ignored.

            // start the timer only if we do not play the hold
            // overridable behaviour: no matter anticipation or hold
            // use the anticipation time for duration control
            if (CurrentAttackAnimationData.AnticipationHold == null)
            {
                stateTimer = Mathf.Max(stateTimer, AttackData.AnticipationTime);
            }

            // 攻击状态Anticipation动作中的特效回调
            if (OnAnticipation != null)
            {
                OnAnticipation();
            }
        }
        else
        {
            // Go right to the hold anticipation state.
            HoldAnticipation();
        }
    }
    protected virtual void HoldAnticipation()
    {
        // Whatever part of AnticipationTime the anticipation clip did not use. AnticipationTime
        // 1.0 with a 0.4 s clip gives 0.6 s of hold. Zero or less skips the hold.
        float extraAnticipationTime = AttackData.AnticipationTime - (CurrentAttackAnimationData.Anticipation != null ? CurrentAttackAnimationData.Anticipation.length : 0);
        if (extraAnticipationTime > 0 && CurrentAttackAnimationData.AnticipationHold != null)
        {
            // Transition to the hold pose.
            this.state = State.Holding;
            TryPlayAnimationAndSound(CurrentAttackAnimationData.AnticipationHold, CurrentAttackAnimationData.AnticipationHoldSoundKey);                        // Animate until we are finished waiting.
            // Assigned, not maxed, so the hold lasts exactly the remaining time.
            stateTimer = extraAnticipationTime;

            if (OnHoldAnticipation != null)
            {
                OnHoldAnticipation();
            }
        }
        else
        {
            // This entity does not have enough time left to perform this anticipation correctly, so switch to the
            // attack.
            Attack();
        }
    }
    protected virtual void Attack()
    {
        if (CurrentAttackAnimationData.Attack != null)
        {
            // Transition to the attack animation.
            this.state = State.Attacking;
            TryPlayAnimationAndSound(CurrentAttackAnimationData.Attack, CurrentAttackAnimationData.AttackSoundKey);

            // 播放攻击动作时的特效。
            if (OnAttack != null)
            {
                OnAttack();
            }
        }
        else
        {
            Recover();
        }
    }
    protected virtual void Recover()
    {
        if (CurrentAttackAnimationData.Recover != null)
        {
            // Transition to the recovery animation.
            this.state = State.Recovering;
            TryPlayAnimationAndSound(CurrentAttackAnimationData.Recover, CurrentAttackAnimationData.RecoverSoundKey);
        }
        else
        {
            Done();
        }
    }
    private void TryPlayAnimationAndSound(AnimationClip animationClip, string soundKey)
    {
        // The sound plays only if the clip actually started.
        if (TryPlayAnimation(animationClip, true) && !string.IsNullOrEmpty(soundKey))
        {
            Owner.PostSoundEventWithPrefix(soundKey);
        }
    }
    protected override void OnExit()
    {
        base.OnExit();
        // The modulo wraps the index: three entries go 0, 1, 2, 0. An empty list never advances
        // it.
        if (AttackData.AnimationDataList.Length > 0)
        {
            // Rotate to the next animation data.
            animationDataIndex++;
            animationDataIndex %= AttackData.AnimationDataList.Length;
        }
    }
}
