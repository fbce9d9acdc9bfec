/*
 * Permissive default state that allows targeting, attacks, movement and AI. It switches between
 * the run and idle clips as rigidbody velocity leaves or returns to near zero. The last choice is
 * remembered, so a clip is replayed only when moving starts or stops.
 */
using UnityEngine;

public class IdleState : EntityState<Entity>
{
	private const float EPSILON = 0.01f;

	private bool wasMoving;

	public IdleState(Entity entity) : base(entity) {
	}
	
	protected override void OnEnter() {
		base.OnEnter();
		// A velocity within 0.01 of zero counts as standing still.
		bool isMoving = !Owner.rigidbody2D.velocity.FuzzyEquals(Vector2.zero, EPSILON);
		TryPlayAnimation(isMoving ? Owner.RunAnimation : Owner.IdleAnimation, false);
		wasMoving = isMoving;
	}
		
	public override bool IsValidTarget(DamageType damageType) {
		return true;
	}
	
	public override bool CanAttack() {
		return true;
	}
	
	public override bool CanMove() {
		return true;
	}

	public override bool CanUpdateAI() {
		return true;
	}
		
	protected override void OnUpdate() {
		base.OnUpdate();
		TryChangingAnimation();
	}
	
	public override void OnPause() {
		base.OnPause();
		TryChangingAnimation();
	}

	private void TryChangingAnimation() {		
		bool isMoving = !Owner.rigidbody2D.velocity.FuzzyEquals(Vector2.zero, EPSILON);
		if (isMoving != wasMoving) {
			TryPlayAnimation(isMoving ? Owner.RunAnimation : Owner.IdleAnimation, false);
			wasMoving = isMoving;
		}
	}	
}
