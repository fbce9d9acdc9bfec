/*
 * Routes each touch to a left or right handler depending on which half of the screen the touch
 * started on.
 */
using UnityEngine;

public class GestureSectionSplitter : GestureHandler
{
    public GestureHandler LeftGestureHandler;
    public GestureHandler RightGestureHandler;

    public override void OnTouchBegan(TouchInfo touchInfo)
    {
        GetSectionGestureHandler(touchInfo).OnTouchBegan(touchInfo);
    }

    public override void OnTouchMoved(TouchInfo touchInfo)
    {
        GetSectionGestureHandler(touchInfo).OnTouchMoved(touchInfo);
    }

    public override void OnTouchEnded(TouchInfo touchInfo)
    {
        GetSectionGestureHandler(touchInfo).OnTouchEnded(touchInfo);
    }

    /// <summary>
    /// Uses the initial position, so a touch keeps the same handler for its whole life even if it
    /// crosses the middle. For example, 1080 px at 400 DPI puts the split at 1080/400*0.5 = 1.35
    /// in.
    /// </summary>
    private GestureHandler GetSectionGestureHandler(TouchInfo touchInfo)
    {
        if (touchInfo.InitialPositionInches.x <
            (Screen.width / TouchPanel.DPI) * 0.5f)
            return LeftGestureHandler;

        return RightGestureHandler;
    }
}
