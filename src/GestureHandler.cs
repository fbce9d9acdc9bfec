/*
 * Base for touch consumers. It receives began, moved and ended callbacks for each touch, so
 * handlers can be chained or routed to one another.
 */
using UnityEngine;

public abstract class GestureHandler : MonoBehaviour
{
    public abstract void OnTouchBegan(TouchInfo touchInfo);

    public abstract void OnTouchMoved(TouchInfo touchInfo);

    public abstract void OnTouchEnded(TouchInfo touchInfo);
}
