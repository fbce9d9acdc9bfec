/*
 * Central touch hub. Input sources report a touch's begin, move and end with a pointer id and a
 * position in inches. It keeps one TouchInfo per active id so that moves and ends carry the
 * original start position, and raises matching events. Instance is the most recently enabled
 * controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchController : MonoBehaviour
{
    public delegate void TouchDelegate(TouchInfo touchInfo);

    public event TouchDelegate OnTouchBegan;
    public event TouchDelegate OnTouchMoved;
    public event TouchDelegate OnTouchEnded;

    private const int MOUSE_BUTTON_TOUCH_INDEX = 0;

    public static TouchController Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// Active touches keyed by id. TouchInfo is a struct, so each updated copy must be stored back.
    /// </summary>
    private Dictionary<int, TouchInfo> touchInfoByID = new Dictionary<int, TouchInfo>();

    /// <summary>
    /// The most recently enabled controller becomes Instance. OnDestroy clears it only while this
    /// controller is still Instance.
    /// </summary>
    protected void OnEnable()
    {
        Instance = this;
    }

    protected void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// A repeated begin for the same id overwrites the old entry and resets its initial position.
    /// </summary>
    public void TouchBegan(int touchID, Vector2 positionInches)
    {
        TouchInfo touchInfo = new TouchInfo(touchID, positionInches);
        touchInfoByID[touchInfo.ID] = touchInfo;

        if (OnTouchBegan != null)
            OnTouchBegan(touchInfo);
    }

    public void TouchMoved(int touchID, Vector2 positionInches)
    {
        TouchInfo touchInfo;

        // Moves for unknown ids, such as after an end or before any begin, are ignored.
        if (!touchInfoByID.TryGetValue(touchID, out touchInfo))
            return;

        touchInfo.PositionInches = positionInches;

        touchInfoByID[touchID] = touchInfo;

        if (OnTouchMoved != null)
            OnTouchMoved(touchInfo);
    }

    public void TouchEnded(int touchID, Vector2 positionInches)
    {
        TouchInfo touchInfo;

        // Ends for unknown ids are ignored, so a duplicate end raises no second event.
        if (!touchInfoByID.TryGetValue(touchID, out touchInfo))
            return;

        touchInfo.PositionInches = positionInches;

        touchInfoByID[touchID] = touchInfo;

        if (OnTouchEnded != null)
            OnTouchEnded(touchInfo);

        // The entry is removed after subscribers run, which ends the touch.
        touchInfoByID.Remove(touchInfo.ID);
    }
}
