/// <summary>
/// Knocked-down state that plays the thrown or regular knockdown clip and lasts at least
/// KnockedDownDuration. Afterwards it plays the get-up clip when one exists, then finishes.
/// Meanwhile only ground damage can target the entity, it cannot block, and it may be re-entered.
/// </summary>
public class KnockedDownState : EntityState<Entity> {
	private enum State { KnockingDown, GettingUp };
	private State state;

	private bool isThrown;

	public KnockedDownState(Entity entity) : base(entity) {
	}

	public override bool CanReEnter() {
		return true;
	}

	/// <summary>
	/// isThrown persists between entries, so set it before each entry to pick the right clip.
	/// </summary>
	public void PreEnter(bool isThrown) {
		this.isThrown = isThrown;
	}

	public override bool IsValidTarget(DamageType damageType) {
		return (damageType & DamageType.Ground) != 0;
	}

	public override bool CanBlock() {
		return false;
	}

	protected override void OnEnter() {
        base.OnEnter();
        TryPlayAnimation(isThrown ? Owner.ThrowKnockedDownAnimation : Owner.KnockedDownAnimation, true);
        state = State.KnockingDown;
        stateTimer = System.Math.Max(stateTimer, Owner.KnockedDownDuration);
    }

	protected override void OnTimerDone() {
		base.OnTimerDone();

		switch (state) {
		case State.KnockingDown:
			if (Owner.GetUpAnimation != null) {
				TryPlayAnimation(Owner.GetUpAnimation, true);
				state = State.GettingUp;
			}
			else {
				Done();
			}
			break;
		case State.GettingUp:
			Done();
			break;
		}
	}	
}
