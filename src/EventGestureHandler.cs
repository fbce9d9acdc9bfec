/*
 * Gesture state machine driven by touch callbacks and per-frame timing. A press starts as Tap or
 * DoubleTap and becomes Swipe or Drag on movement, or Hold after HoldThreshold. A swipe lasting
 * past SwipeTimeout becomes Drag, and a release resets the state to None. Each transition, and
 * each Held update, fires GestureChanged with the previous and new type. Pausing disables Update
 * and clears the state.
 */
using System;
using UnityEngine;
using BELTENIX;

/// <summary>
/// Distinguishes tap, double tap, swipe, hold and drag gestures from touch
/// input and raises GestureChanged whenever the gesture state changes.
/// </summary>
public class EventGestureHandler : GestureHandler, IPausable
{
    public enum GestureState
    {
        Detected, Held, Released, Timeout
    }

    public enum GestureType
    {
        None, Tap, DoubleTap, Swipe, Hold, Drag
    }

    /// <summary>
    /// Last touch seen. It is sent with every event, so transitions that Update triggers carry the
    /// latest position.
    /// </summary>
    private TouchInfo lastTouchInfo;

    /// <summary>
    /// Current gesture, None between touches. Compare with the same-named parameters in several
    /// methods.
    /// </summary>
    private GestureType gestureType;
    /// <summary>
    /// Seconds since the last SetState. It drives the Hold threshold, the swipe timeout and the
    /// double-tap hold limit.
    /// </summary>
    private float stateTimer;

    /// <summary>
    /// Seconds left in which a new press near previousTapLocation counts as a double tap. It counts
    /// down in Update.
    /// </summary>
    private float doubleTapTimeWindow;
    private Vector2 previousTapLocation;

    public float DoubleTapMaximumDelay = 0.4f;
    public float DoubleTapMaximumHoldtime = 0.5f;
    public float DoubleTapThresholdDistance = 0.5f; // Distance in inches

    public float DragDistanceThreshold = 0.4f;   // Distance in inches
    public float HoldThreshold = 0.15f;           // Time in seconds
    public float SwipeThresholdLength = 0.2f;    // Distance in inches
    public float SwipeTimeout = 0.32f;

    /// <summary>
    /// Arguments are the previous gesture type, the new gesture type, the state and the last touch
    /// info.
    /// </summary>
    public event Action<GestureType, GestureType, GestureState, TouchInfo> GestureChanged;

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
        lastTouchInfo = touchInfo;

        // For example, with the defaults, a press 0.3 s after a short tap and 0.2 in away from it
        // finds the window still at 0.1 s and 0.2 < 0.5, so it is a DoubleTap.
        GestureType gestureType = IsDoubleTap(touchInfo.PositionInches) ?
            GestureType.DoubleTap : GestureType.Tap;
        // The event is raised before SetState so that its previous type is the state being left.
        NotifyGestureChanged(gestureType, GestureState.Detected);
        SetState(gestureType);
    }

    public override void OnTouchMoved(TouchInfo touchInfo)
    {
        lastTouchInfo = touchInfo;

        float distance;
        switch (gestureType)
        {
            case GestureType.Tap:
            case GestureType.DoubleTap:
                // Start checking for drag and swipe detection.  If
                // press is too long, this will be disabled/overridden.
                distance = Vector2.Distance(
                    touchInfo.InitialPositionInches,
                    touchInfo.PositionInches);

                // The swipe test runs first. With the defaults (swipe 0.2 in, drag 0.4 in), any
                // move of at least 0.2 in becomes Swipe, so Drag is reachable here only if
                // DragDistanceThreshold is set below SwipeThresholdLength.
                if (distance >= SwipeThresholdLength)
                {
                    NotifyGestureChanged(GestureType.Swipe, GestureState.Detected);
                    SetState(GestureType.Swipe);
                }
                else if (distance >= DragDistanceThreshold)
                {
                    NotifyGestureChanged(GestureType.Drag, GestureState.Detected);
                    SetState(GestureType.Drag);
                }
                break;

            // Drag and Hold report Held on each move. Swipe and None ignore moves.
            case GestureType.Drag:
                NotifyGestureChanged(GestureType.Drag, GestureState.Held);
                break;

            case GestureType.Hold:
                // A hold that moves DragDistanceThreshold from its start becomes a drag. Hold
                // never turns into Swipe.
                if (Vector2.Distance(touchInfo.InitialPositionInches, touchInfo.PositionInches) >=
                    DragDistanceThreshold)
                {
                    NotifyGestureChanged(GestureType.Drag, GestureState.Detected);
                    SetState(GestureType.Drag);
                }
                else
                {
                    NotifyGestureChanged(GestureType.Hold, GestureState.Held);
                }
                break;
        }
    }

    public override void OnTouchEnded(TouchInfo touchInfo)
    {
        lastTouchInfo = touchInfo;

        // Only Tap, DoubleTap and Swipe releases can open a double-tap window. Hold and Drag
        // releases do not.
        switch (gestureType)
        {
            case GestureType.Tap:
            case GestureType.DoubleTap:
            case GestureType.Swipe:
                TrackTap(touchInfo.PositionInches);
                break;
        }

        // A release reports None as the new type and the ended gesture as the previous type.
        NotifyGestureChanged(GestureType.None, GestureState.Released);
        SetState(GestureType.None);
    }

    private void NotifyGestureChanged(GestureType gestureType, GestureState gestureState)
    {
        // The field this.gestureType is sent as the previous type, separate from the parameter
        // that names the new type.
        if (GestureChanged != null)
            GestureChanged(this.gestureType, gestureType, gestureState, lastTouchInfo);
    }

    /// <summary>
    /// Unity calls Update only while the component is enabled, so timing stops during a pause.
    /// </summary>
    private void Update()
    {
        // Update the state timer.
        stateTimer += Time.deltaTime;

        if (doubleTapTimeWindow > 0f)
            doubleTapTimeWindow -= Time.deltaTime;

        // Timeout per-state slices.
        switch (gestureType)
        {
            case GestureType.Tap:
            case GestureType.DoubleTap:
                // For example, with the default 0.15 s, a press held still that long changes from
                // Tap into Hold.
                if (stateTimer >= HoldThreshold)
                {
                    NotifyGestureChanged(GestureType.Hold, GestureState.Detected);
                    SetState(GestureType.Hold);
                }
                break;

            case GestureType.Swipe:
                // A swipe still held after SwipeTimeout (default 0.32 s) is reclassified as Drag.
                if (stateTimer >= SwipeTimeout)
                {
                    NotifyGestureChanged(GestureType.Drag, GestureState.Detected);
                    SetState(GestureType.Drag);
                }
                break;
        }
    }

    private bool IsDoubleTap(Vector2 location)
    {
        return doubleTapTimeWindow > 0f &&
            Vector2.Distance(location, previousTapLocation) < DoubleTapThresholdDistance;
    }

    private void TrackTap(Vector2 location)
    {
        // A press held for DoubleTapMaximumHoldtime or longer opens no window. stateTimer counts
        // from the last transition, so for a swipe it counts from when the swipe was detected.
        if (stateTimer < DoubleTapMaximumHoldtime)
        {
            previousTapLocation = location;
            doubleTapTimeWindow = DoubleTapMaximumDelay;
        }
    }

    /// <summary>
    /// Every transition resets stateTimer, so each threshold measures time spent in the current
    /// state.
    /// </summary>
    private void SetState(GestureType gestureType)
    {
        this.gestureType = gestureType;
        ResetStateTimer();
    }

    private void ResetStateTimer()
    {
        stateTimer = 0f;
    }

    /// <summary>
    /// Clears the state without raising GestureChanged, so listeners get no Released event for an
    /// interrupted gesture.
    /// </summary>
    public void OnPause()
    {
        enabled = false;
        SetState(GestureType.None);
    }

    public void OnResume()
    {
        enabled = true;
    }
}
