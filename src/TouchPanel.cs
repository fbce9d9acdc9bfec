/*
 * UI event receiver that converts pointer down, drag and up positions from pixels to inches, then
 * forwards them with the pointer id to TouchController.Instance.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TouchPanel : UIBehaviour, IDragHandler, IEventSystemHandler, IPointerDownHandler, IPointerUpHandler
{
    public static float DPI
    {
        get
        {
            // Falls back to 200 when Screen.dpi reports zero or less. At that value, 400 px
            // becomes 2 in.
            return Screen.dpi <= 0f ? 200f : Screen.dpi;
        }
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        Vector2 positionInches = eventData.position / DPI;
        TouchController.Instance.TouchBegan(eventData.pointerId, positionInches);
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector2 positionInches = eventData.position / DPI;
        TouchController.Instance.TouchMoved(eventData.pointerId, positionInches);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        Vector2 positionInches = eventData.position / DPI;
        TouchController.Instance.TouchEnded(eventData.pointerId, positionInches);
    }
}
