/*
 * Runs the boss's slam attack as a chain of phases: anticipate, rise, fall onto the target, slam,
 * stay vulnerable, recover, then finish. OnTimerDone moves the chain one phase forward each time
 * it runs, whether the base state timer or a tween completion calls it. Rising and Falling tween
 * the shadow controller's ShadowHeight, and OnUpdate copies that height into the body's local y,
 * so the body lifts while the root stays on the ground. The tweens carry the owner as their id,
 * which lets pause and resume reach them, and the hit box is taken from the first animation entry
 * of SlamAttackData.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class BossDarrellSlamState : EntityState<BossDarrell>
{
    protected enum DarrellSlamState
    {
        Anticipating,
        Rising,
        Falling,
        Slamming,
        Vulnerable,
        Recovering
    }

    /// <summary>
    /// Selects the next step in OnTimerDone; each phase method sets it first, before any timer or
    /// tween can advance it.
    /// </summary>
    protected DarrellSlamState state;
    private ShadowController shadowController;

    private HashSet<GameObject> ignoreSet = new HashSet<GameObject>();

    public BossDarrellSlamState(BossDarrell bossDarrell) : base(bossDarrell) { }

    protected override void OnEnter()
    {
        base.OnEnter();
        shadowController = Owner.GetComponentInChildren<ShadowController>();
        Anticipate();
    }

    public override bool CanUpdateAI()
    {
        return true;
    }

    /// <summary>
    /// Damage of any type is accepted only after landing, in Vulnerable and Recovering;
    /// anticipation, flight and the slam itself take no damage.
    /// </summary>
    public override bool IsValidTarget(DamageType damageType)
    {
        return state == DarrellSlamState.Vulnerable || state == DarrellSlamState.Recovering;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // ShadowHeight changes only while the rise and fall tweens run, so the body is synced only
        // in those phases.
        if (state == DarrellSlamState.Rising ||
            state == DarrellSlamState.Falling)
        {
            UpdateShadowHeight();
        }
    }

    public override void OnPause()
    {
        base.OnPause();
        // Pauses every tween with the owner as id, which covers the rise and fall tweens tagged in
        // Rise and Fall.
        DOTween.Pause(Owner);
    }

    public override void OnResume()
    {
        base.OnResume();
        DOTween.Play(Owner);
    }

    protected override void OnTimerDone()
    {
        base.OnTimerDone();
        switch (state)
        {
            case DarrellSlamState.Anticipating:
                Rise();
                break;
            case DarrellSlamState.Rising:
                Fall();
                break;
            case DarrellSlamState.Falling:
                Slam();
                break;
            case DarrellSlamState.Slamming:
                Vulnerable();
                break;
            case DarrellSlamState.Vulnerable:
                Recover();
                break;
            case DarrellSlamState.Recovering:
                Done();
                break;
        }
    }

    private void Anticipate()
    {
        this.state = DarrellSlamState.Anticipating;
        TryPlayAnimation(Owner.SlamAnticipationAnimation, true);
    }

    private void Rise()
    {
        Audio.PostEvent("Darrel_Jump", Owner.gameObject);
        state = DarrellSlamState.Rising;

        Owner.WorldCollider.enabled = false;
        TryPlayAnimation(Owner.SlamRiseAnimation, true);
        // An infinite timer keeps the base timer from ending Rising; the tween's OnComplete calls
        // OnTimerDone instead.
        this.stateTimer = float.PositiveInfinity;

        DOTween.To(
            () => this.shadowController.ShadowHeight,
            h => this.shadowController.ShadowHeight = h,
            Owner.SlamRiseHeight, Owner.SlamRiseDuration)
            .SetId(Owner)
            .SetEase(Ease.InQuad)
            .OnComplete(OnTimerDone);
    }

    private void Fall()
    {
        Audio.PostEvent("Darrel_Fall_And_Slam", Owner.gameObject);
        state = DarrellSlamState.Falling;
        TryPlayAnimation(Owner.SlamFallAnimation, true);
        this.stateTimer = float.PositiveInfinity;

        // While airborne the root is moved to the target's x and y, keeping its own z, so the fall
        // lands on the target.
        Vector2 targetPos = BELTENIX.Gameplay.Instance.EnemyTarget.transform.position.XY();
        Owner.transform.position = new Vector3(targetPos.x, targetPos.y, Owner.transform.position.z);
        // Falls back to height 0 in the same SlamRiseDuration used for the rise, on a linear ease.
        DOTween.To(
            () => this.shadowController.ShadowHeight,
            h => this.shadowController.ShadowHeight = h,
            0f, Owner.SlamRiseDuration)
            .SetId(Owner)
            .SetEase(Ease.Linear)
            .OnComplete(OnTimerDone);
    }    

    private void Slam()
    {
        state = DarrellSlamState.Slamming;
        // Collision returns on landing, and one last sync sets the body to height 0, since
        // OnUpdate stops syncing after Falling.
        Owner.WorldCollider.enabled = true;
        UpdateShadowHeight();
        // The slam animation's "Damage" trigger reaches OnAnimationTrigger, which calls
        // DamageOnce.
        TryPlayAnimation(Owner.SlamAttackData.AnimationDataList[0].Attack, true);
    }

    private void Vulnerable()
    {
        state = DarrellSlamState.Vulnerable;
        TryPlayAnimation(Owner.SlamVulnerableAnimation, true);
        // Vulnerable lasts SlamVulnerableDuration; Anticipating, Slamming and Recovering set no
        // timer here.
        stateTimer = Owner.SlamVulnerableDuration;
    }

    private void Recover()
    {
        state = DarrellSlamState.Recovering;
        TryPlayAnimation(Owner.SlamRecoveryAnimation, true);
    }

    private void UpdateShadowHeight()
    {
        var pos = Owner.Body.transform.localPosition;
        pos.y = shadowController.ShadowHeight;
        Owner.Body.transform.localPosition = pos;
    }

    public override void OnAnimationTrigger(string key)
    {
        if (key == "Damage")
        {
            DamageOnce();
        }
        else
        {
            base.OnAnimationTrigger(key);
        }
    }

    /// <summary>
    /// Builds the hit box from the first slam animation entry, mirrored when the root's x scale is
    /// negative, and returns the damage total that BoxcastDamageXY reports.
    /// </summary>
    protected virtual int DamageOnce()
    {
        ignoreSet.Clear();
        var bounds = Owner.SlamAttackData.AnimationDataList[0].GetFacingHitBounds(
            Owner.transform.position,
            Owner.transform.localScale.x < 0f);

        RenderUtil.DrawDebugBoundsXY(bounds, 0.25f);

        return GameUtil.BoxcastDamageXY(
            Owner.gameObject, bounds, this.Owner.SlamAttackData.Damage, Owner.SlamAttackData.DamageType,
            Owner.SlamAttackData.ImpactSound, Hero.AttackType.None, Owner.SlamAttackData.KnockbackForce, ignoreSet);
    }
}
