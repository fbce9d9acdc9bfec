/*
 * Posts configurable audio events when a pointer presses and releases on the ScrollRect's object.
 * Awake adds two entries to an EventTrigger, one for PointerDown and one for PointerUp. Each entry
 * calls a method that posts the event name held in a public field.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace BELTENIX.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollRectAudio: MonoBehaviour
    {
        EventTrigger events;
        /// <summary>
        /// Event names are public, so each scroll view can override them in the Inspector.
        /// </summary>
        public string AudioEventTouchDown = "Move_Start";
        public string AudioEventTouchUp = "Move_Stop";

        void Awake()
        {
            events = gameObject.GetAddComponent<EventTrigger>();
            
            //add trigger on pointer down
            EventTrigger.TriggerEvent eventDown = new EventTrigger.TriggerEvent();
            // The event data argument is ignored, so only the press itself triggers the sound.
            eventDown.AddListener((x) => PlayTouchDownSound());
            EventTrigger.Entry entryDown = new EventTrigger.Entry
            {
                callback = eventDown,
                eventID = EventTriggerType.PointerDown
            };
            // Entries are appended, so any triggers already on the EventTrigger remain.
            events.triggers.Add(entryDown);

            //add trigger on pointer up
            EventTrigger.TriggerEvent eventUp = new EventTrigger.TriggerEvent();
            eventUp.AddListener((x) => PlayTouchUpSound());
            EventTrigger.Entry entryUp = new EventTrigger.Entry
            {
                callback = eventUp,
                eventID = EventTriggerType.PointerUp
            };
            events.triggers.Add(entryUp);
        }

        void PlayTouchDownSound( )
        {
            // The field is read at press time, so changes made after Awake take effect.
            Audio.PostEvent(AudioEventTouchDown);
        }

        void PlayTouchUpSound()
        {
            Audio.PostEvent(AudioEventTouchUp);
        }
    }
}
