/*
 * Scrolls the background in proportion to the driving target's current scroll speed. Awake records
 * the target's starting speed and registers with the pause stack. While the quest pause is active,
 * the component disables itself, so Update stops and the children stay still.
 */
using UnityEngine;
using BELTENIX;
using BELTENIX.Driving;

public class ScrollingDrivingBackground : ScrollingBackground, IPausable
{
    private DrivingTarget drivingTarget;
    private float drivingTargetInitialSpeed;

    protected override float Speed
    {
        // Simplifies to BaseSpeed times current speed over starting speed, so a start of 4 and a
        // current 6 scroll 1.5 times as fast; the starting speed is the divisor and must not be
        // zero.
        get { return BaseSpeed * (1f + (drivingTarget.ScrollSpeed - drivingTargetInitialSpeed) / drivingTargetInitialSpeed); }
    }

    // IPausable /////////////////////////////////////////////////////////////////

    public PauseFlags PauseFlags { get { return PauseFlags.Quest; } }

    void Awake()
    {
        drivingTarget = DrivingTarget.Instance;
        drivingTargetInitialSpeed = drivingTarget.ScrollSpeed;
        // Paired with the removal in OnDestroy, so the pause stack never holds a destroyed
        // background.
        PauseStack.Instance.AddPausable(this);
    }

    void OnDestroy()
    {
        PauseStack.Instance.RemovePausable(this);
    }

    public void OnPause()
    {
        enabled = false;
    }

    public void OnResume()
    {
        enabled = true;
    }
}
