/*
 * Boss teleport in three timer-driven steps: play the out clip, move to TeleportTarget and wait
 * teleportDelay, then play the in clip and finish. Entry requires the owner to be able to attack,
 * and the boss cannot be targeted during the teleport.
 */
using UnityEngine;

public class TeleportState : EntityState<BossBoxMax> {
	protected enum State { AnimatingOut, Teleporting, AnimatingIn };
	protected State state;

    private AnimationClip teleportOutAnimation;
    private float teleportDelay;
    private AnimationClip teleportInAnimation;

    public TeleportState(BossBoxMax owner, AnimationClip teleportOutAnimation, float teleportDelay, AnimationClip teleportInAnimation)
        : base(owner) {
        this.teleportOutAnimation = teleportOutAnimation;
        this.teleportDelay = teleportDelay;
        this.teleportInAnimation = teleportInAnimation;
    }

	public override bool CanEnter() {
		return Owner.CanAttack();
	}

	public override bool CanUpdateAI() {
		return true;
	}

	public override bool CanAttack() {
		return true;
	}
	
	public override bool IsValidTarget(DamageType damageType) {
		return false;
	}
	
	protected override void OnEnter() {
		base.OnEnter();
		AnimateOut();
	}
	
	protected override void OnTimerDone() {
		base.OnTimerDone();
		
		// Each timer expiry advances one step; the Teleporting case is reached only when
		// teleportDelay was positive.
		switch (state) {
		case State.AnimatingOut:
			Teleport();
			break;
		case State.Teleporting:
			AnimateIn();
			break;
		case State.AnimatingIn:
			Done();
			break;
		}
	}

	private void AnimateOut() {
		state = State.AnimatingOut;
		TryPlayAnimation(teleportOutAnimation, true);
	}
	
	/// <summary>
	/// The in animation waits out teleportDelay; with no delay it runs right away.
	/// </summary>
	private void Teleport() {
		state = State.Teleporting;
		stateTimer = teleportDelay;
		// The position changes before the in clip plays, so the boss reappears already at the
		// target.
		Owner.transform.position = Owner.TeleportTarget.position;
		if (teleportDelay <= 0f)
			AnimateIn();
	}
	
	private void AnimateIn() {
		state = State.AnimatingIn;
		TryPlayAnimation(teleportInAnimation, true);
	}
}
