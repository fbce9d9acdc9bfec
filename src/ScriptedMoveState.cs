/*
 * Idle-derived state that moves the hero toward the point given to PreEnter. It acts as a steering
 * behavior, outputting velocity along the remaining offset only while active. The state finishes
 * once the hero is close enough, and it refuses targeting and attacks throughout.
 */
using BELTENIX;
using BELTENIX.Steering;
using UnityEngine;

public class ScriptedMoveState : IdleState, ISteeringBehavior {
    private const float CLOSE_ENOUGH = 0.25f;

    public Vector2 Direction { get; private set; }

    private Vector2 targetLocation;
    private bool active;

    public ScriptedMoveState(Hero hero) : base(hero)
    {

    }

    public void PreEnter(Vector2 targetLocation) {
        this.targetLocation = targetLocation;
    }

    public override bool IsValidTarget(DamageType damageType)
    {
        return false;
    }

    protected override void OnEnter() {
        base.OnEnter();
        active = true;
    }

    public override bool CanAttack()
    {
        return false;
    }

    protected override void OnUpdate() {
        base.OnUpdate();
        Vector2 diff = targetLocation - Owner.transform.position.XY();
        // This compares squared length, so 0.25 means within 0.5 units.
        if (diff.SqrMagnitude() < CLOSE_ENOUGH) {
            Direction = Vector2.zero;
            Done();
        }
        else {
            Direction = diff;
        }
    }

    protected override void OnExit() {
        base.OnExit();
        active = false;
    }

    public Steering GetSteering(ISteeringAgent agent) {
        if (active) {
            // Direction is not normalized, so velocity scales with distance: 2 units away yields
            // twice MaxSpeed.
            return new Steering() { LookDirection = Direction, Velocity = Direction * agent.MaxSpeed };
        }
        else {
            // Inactive, it returns a default Steering.
            return new Steering();
        }
    }
}
