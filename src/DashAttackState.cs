/*
 * Melee attack that dashes its owner sideways. Attack starts damage, turns off steering and builds
 * a DOTween sequence: velocity eases to DashSpeed in the facing direction, holds, then eases to
 * zero, and on completion steering is turned back on. A DashDuration of zero or less skips the
 * dash and recovers at once. The non-generic class binds the generic one to Entity and
 * DashAttackData.
 */
using DG.Tweening;
using BELTENIX.Steering;
using UnityEngine;

public class DashAttackState : DashAttackState<Entity, DashAttackData>
{
    public DashAttackState(Entity owner, DashAttackData attackData) : base(owner, attackData)
    {
    }
}

public class DashAttackState<EntityType, DataType> : MeleeAttackState<EntityType, DataType>
    where EntityType : Entity where DataType : DashAttackData
{
    public DashAttackState(EntityType owner, DataType attackData) : base(owner, attackData)
    {
    }

    protected override void Attack()
    {
        base.Attack();
        this.stateTimer = this.AttackData.DashDuration;

        float dashDuration = AttackData.DashDuration;
        if (dashDuration > 0f)
        {
            DamageStart();

            Owner.GetComponent<SteeringAgent>().enabled = false;

            var dashSequence = DOTween.Sequence();
            // The owner id lets calls such as DOTween.Pause(Owner) reach this sequence.
            dashSequence.SetId(Owner);
            var accelTween =
                DOTween.To(() => Owner.rigidbody2D.velocity,
                    v => Owner.rigidbody2D.velocity = v,
                    new Vector2(Mathf.Sign(Owner.transform.localScale.x) * AttackData.DashSpeed, 0f),
                    AttackData.DashAccelerationTime);
            dashSequence.Append(accelTween);

            // The hold is whatever remains of the duration; e.g. duration 1.0, acceleration 0.2
            // and deceleration 0.3 give 0.5 s at full speed.
            dashSequence.AppendInterval(dashDuration - AttackData.DashAccelerationTime - AttackData.DashDecelerationTime);

            var decelTween =
                DOTween.To(() => Owner.rigidbody2D.velocity,
                    v => Owner.rigidbody2D.velocity = v,
                    Vector2.zero,
                    AttackData.DashDecelerationTime);

            dashSequence.Append(decelTween);
            dashSequence.OnComplete(OnDashEnd);
        }
        else
        {
            Recover();
        }
    }

    private void OnDashEnd()
    {
        Owner.GetComponent<SteeringAgent>().enabled = true;
    }

    /// <summary>
    /// Returns where the owner should stand to dash into the target. E.g. ContactPoint (1,0) and
    /// DashDistance 4 give an offset (4,0); with the target at x 10 and the owner at x 2 the spot
    /// is x 6, and with the owner at x 12 the offset flips to (-4,0) and the spot is x 14.
    /// </summary>
    public override Vector2 GetAttackTargetLocation()
    {
        var offset = CurrentAttackAnimationData.ContactPoint + (Vector2.right * AttackData.DashDistance * 0.75f);
        var targetLocation = (Vector2) BELTENIX.Gameplay.Instance.EnemyTarget.transform.position;
        var direction = targetLocation.x - Owner.transform.position.x > 0f ? 1 : -1;
        offset.x *= direction;
        return targetLocation - offset;
    }
}
