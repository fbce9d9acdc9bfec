/*
 * Drives the dying boss horizontally off screen, away from the enemy target. On enter it turns off
 * world collision and steering, eases horizontal velocity from its current value to MaxSpeed with
 * an exponential ease-in, faces the boss that way and plays the dying-move animation. Each update
 * counts down a six-second budget and posts the victory music once the boss is no longer seen by
 * the main camera. Exit turns collision and steering back on and zeroes velocity.
 */
using DG.Tweening;
using UnityEngine;

public class BossDarrellDyingMoveState : EntityState<BossDarrell>
{
    public float MaxSpeed = 10f;
    private const float accelDuration = 2f;
    private const float coastDuration = 4f;
    private float timeRemaining;
    private Vector2 facingDirection;
    private bool victoryMusicPlayed;

    public BossDarrellDyingMoveState(BossDarrell bossDarrell) : base(bossDarrell) { }

    protected override void OnEnter()
    {
        base.OnEnter();
        timeRemaining = accelDuration + coastDuration;

        // Points from the target to the boss, so a positive x sends the boss right at +MaxSpeed
        // and any other x, zero included, sends it left.
        facingDirection = Owner.transform.position.XY() -
                          BELTENIX.Gameplay.Instance.EnemyTarget.transform.position.XY();

        Owner.WorldCollider.enabled = false;
        Owner.Steering.enabled = false;

        DOTween.To(
            () => Owner.rigidbody2D.velocity.x,
            s => Owner.rigidbody2D.velocity = new Vector2(s, 0f),
            facingDirection.x > 0f ? MaxSpeed : -MaxSpeed, accelDuration)
            .SetEase(Ease.InExpo);

        Owner.SetFacingDirection(facingDirection);

        TryPlayAnimation(Owner.DyingMoveAnimation);
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // The flag makes the music post once, on the first frame the boss is outside the main
        // camera.
        if (!this.victoryMusicPlayed && !GameUtil.IsSeenByMainCamera(Owner.transform))
        {
            Audio.PostEvent("Music_Boss_Victory");
            victoryMusicPlayed = true;
        }

        timeRemaining -= Time.deltaTime;

        if (timeRemaining <= 0f)
        {
            Done();
        }
    }

    protected override void OnExit()
    {
        base.OnExit();
        Owner.WorldCollider.enabled = true;
        Owner.Steering.enabled = true;

        Owner.rigidbody2D.velocity = Vector2.zero;
    }
}
