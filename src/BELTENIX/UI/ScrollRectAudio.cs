using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BELTENIX.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectAudio: MonoBehaviour
    {
        EventTrigger events;
        public string AudioEventTouchDown = "Move_Start";
        public string AudioEventTouchUp = "Move_Stop";

        void Awake()
        {
            // Reuses an existing EventTrigger if present, so these entries are appended to any
            // triggers already on it.
            events = gameObject.GetAddComponent<EventTrigger>();
            
            //add trigger on pointer down
            EventTrigger.TriggerEvent eventBeginDrag = new EventTrigger.TriggerEvent();
            // Pointer down, not drag begin, starts the sound, so a tap without scrolling still
            // plays both events.
            eventBeginDrag.AddListener((x) => OnBeginDrag());
            EventTrigger.Entry entryDrag = new EventTrigger.Entry
            {
                callback = eventBeginDrag,
                eventID = EventTriggerType.PointerDown
            };
            events.triggers.Add(entryDrag);

            //add trigger on pointer up
            EventTrigger.TriggerEvent eventEndDrag = new EventTrigger.TriggerEvent();
            // Pointer up stops the sound, pairing with each pointer down.
            eventEndDrag.AddListener((x) => OnEndDrag());
            EventTrigger.Entry entryUp = new EventTrigger.Entry
            {
                callback = eventEndDrag,
                eventID = EventTriggerType.PointerUp
            };
            events.triggers.Add(entryUp);
        }

        void OnBeginDrag( )
        {
            Audio.PostEvent(AudioEventTouchDown);
        }

        void OnEndDrag()
        {
            Audio.PostEvent(AudioEventTouchUp);
        }
    }
}
