/*
 * Melee attack for Brute-derived owners that leaps toward the enemy target during anticipation.
 * The owner is tweened linearly over the current stateTimer, cannot be hurt while holding or
 * attacking, and has its hit bounds enlarged by the jump distance.
 */
using UnityEngine;
using BELTENIX;
using DG.Tweening;
using BELTENIX.Steering;

public class JumpAttackState<EntityType, DataType> : MeleeAttackState<EntityType, DataType>
    where EntityType : Brute
    where DataType : JumpAttackData
{
    public JumpAttackState(EntityType owner, DataType attackData)
        : base(owner, attackData) {
    }

    protected override void HoldAnticipation() {
        base.HoldAnticipation();

        Vector3 diff = Gameplay.Instance.EnemyTarget.transform.position - Owner.transform.position;
        // The XY offset is capped: a target 10 units away with MaxJumpDistance 4 gives a 4-unit
        // move in the same direction, while z is kept.
        diff = MathExtensions.XYZ(Vector2.ClampMagnitude(diff.XY(), AttackData.MaxJumpDistance), diff.z);

        Owner.transform.DOMove(Owner.transform.position + diff, stateTimer)
            .SetEase(Ease.Linear);
    }

    public override bool CanBeHurt(DamageType damageType) {
        if (state == State.Holding || state == State.Attacking) {
            return false;
        }
        return base.CanBeHurt(damageType);
    }

    public override Bounds GetFacingHitBounds() {
        Bounds bounds = base.GetFacingHitBounds();
        bounds.Expand((Vector3.up + Vector3.right)* AttackData.MaxJumpDistance);

        return bounds;
    }

    public override Vector2 GetAttackTargetLocation()
    {
        return Gameplay.Instance.EnemyTarget.transform.position;
    }
}
