/*
 * Converts a touch drag into a steering direction. The direction is the vector from a floating
 * centre to the finger, ignored inside ZeroThreshold, clamped to TouchCenterPullRadius and scaled
 * so its length is at most 1. When the finger goes past the radius, the centre follows it.
 * GetSteering turns the direction into a look direction and a velocity scaled by the agent's max
 * speed.
 */
using UnityEngine;
using BELTENIX;
using BELTENIX.Steering;

/// <summary>
/// Turns touch drags into a movement direction and provides it as steering
/// for the hero.
/// </summary>
public class HeroMoveGestureHandler : GestureHandler, ISteeringBehavior, IPausable
{
    public Vector2 Direction
    {
        get;
        private set;
    }
    private Vector2 TouchCenter;
    public float TouchCenterPullRadius = 20f;
    public float ZeroThreshold = 2.0f;

    public PauseFlags PauseFlags
    {
        get { return PauseFlags.Input; }
    }

    private void Awake()
    {
        PauseStack.Instance.AddPausable(this);
    }

    private void OnDestroy()
    {
        PauseStack.Instance.RemovePausable(this);
    }

    public override void OnTouchBegan(TouchInfo touchInfo)
    {
        // Each new touch re-anchors the centre at its starting point.
        TouchCenter = touchInfo.InitialPositionInches;
    }

    public override void OnTouchMoved(TouchInfo touchInfo)
    {
        var inchDelta = touchInfo.PositionInches - TouchCenter;

        // For example, with radius 20 and threshold 2, a delta of (10,0) gives (0.5,0), (30,0) is
        // clamped to (1,0), and (1,0) falls in the dead zone and gives zero.
        if (inchDelta.sqrMagnitude > ZeroThreshold * ZeroThreshold)
            Direction = Vector2.ClampMagnitude(inchDelta, TouchCenterPullRadius) / TouchCenterPullRadius;
        else
            Direction = Vector2.zero;

        // Moves the centre so the finger sits exactly one radius away along Direction. For
        // example, a finger at (30,0) with the centre at (0,0) moves the centre to (10,0).
        if (inchDelta.sqrMagnitude > TouchCenterPullRadius * TouchCenterPullRadius)
        {
            TouchCenter = touchInfo.PositionInches - Direction * TouchCenterPullRadius;
        }
    }

    public override void OnTouchEnded(TouchInfo touchInfo)
    {
        Direction = Vector2.zero;
    }

    public void ResetDirection()
    {
        Direction = Vector2.zero;
    }

    /// <summary>
    /// Returns a default-constructed Steering when the direction is zero.
    /// </summary>
    public Steering GetSteering(ISteeringAgent agent)
    {
        if (Direction != Vector2.zero)
        {
            return new Steering()
            {
                LookDirection = Direction,
                Velocity = Direction * agent.MaxSpeed
            };
        }
        return new Steering();
    }

    /// <summary>
    /// Clears Direction so that no movement keeps being reported while paused.
    /// </summary>
    public void OnPause()
    {
        enabled = false;
        ResetDirection();
    }

    public void OnResume()
    {
        enabled = true;
    }
}
