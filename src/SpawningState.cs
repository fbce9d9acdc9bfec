/// <summary>
/// Enemy spawn state that first sets the calm or idle clip according to StartAggressive, then plays
/// the spawn clip and finishes when its timer expires. During spawning the enemy cannot be targeted
/// or hurt, the AI does not update, and re-entry is refused.
/// </summary>
public class SpawningState : EntityState<Enemy> {
    public SpawningState(Enemy enemy) : base(enemy) {
    }

    public override bool CanUpdateAI() {
        return false;
    }

    public override bool CanReEnter() {
        return false;
    }

    protected override void OnEnter() {
        base.OnEnter();
        TryPlayAnimation(Owner.StartAggressive ? Owner.IdleAnimation : Owner.CalmAnimation, false);
        TryPlayAnimation(Owner.SpawnAnimation, true);
    }

    protected override void OnTimerDone() {
        base.OnTimerDone();
        Done();
    }

    public override bool IsValidTarget(DamageType damageType) {
        return false;
    }

    public override bool CanBeHurt(DamageType damageType) {
        return false;
    }
}
