/*
 * Moves a graphic down by OffsetY while its parent Selectable is held with the pointer inside, and
 * back up otherwise. Awake adds pointer down, up, enter and exit entries to an EventTrigger on the
 * selectable; each entry sets one flag and calls UpdateState. The down flag keeps the shift
 * applied at most once, so Drop and Raise alternate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.UI
{
    /// <summary>
    /// All logic for moving the button graphic on press and back up again.
    /// </summary>
    public class ButtonGraphic : MonoBehaviour
    {
        /// <summary>
        /// How many pixels the graphic moves down when the button is pressed.
        /// </summary>
        public float OffsetY = 7f;

        private Selectable selectable;
        private Graphic graphic;
        private Vector3 offset;
        private bool down;
        private bool pointerDown;
        private bool pointerInside;

        private void Awake()
        {
            this.graphic = this.GetComponent<Graphic>();
            this.selectable = this.GetComponentInParent<Selectable>();
            // Computed once, so changing OffsetY after Awake has no effect.
            this.offset = new Vector3(0, this.OffsetY, 0);

            // Without a parent Selectable no triggers are added, so the graphic never moves.
            if (this.selectable != null)
            {
                // Entries are appended to the trigger list, so entries already on it remain.
                var events = this.selectable.gameObject.GetAddComponent<EventTrigger>();
                if (events.triggers == null)
                {
                    events.triggers = new List<EventTrigger.Entry>();
                }

                this.AddEventTrigger(ref events, this.OnPointerDown, EventTriggerType.PointerDown);
                this.AddEventTrigger(ref events, this.OnPointerUp, EventTriggerType.PointerUp);
                this.AddEventTrigger(ref events, this.OnPointerEnter, EventTriggerType.PointerEnter);
                this.AddEventTrigger(ref events, this.OnPointerExit, EventTriggerType.PointerExit);
            }
        }

        private void AddEventTrigger(ref EventTrigger events, Action action, EventTriggerType eventTriggerType)
        {
            var trigger = new EventTrigger.TriggerEvent();
            // The lambda drops the event data and calls only the parameterless action.
            trigger.AddListener(x => action());

            var entry = new EventTrigger.Entry { callback = trigger, eventID = eventTriggerType };
            events.triggers.Add(entry);
        }

        public void OnPointerDown()
        {
            this.pointerDown = true;
            this.UpdateState();
        }

        public void OnPointerUp()
        {
            this.pointerDown = false;
            this.UpdateState();
        }

        public void OnPointerEnter()
        {
            this.pointerInside = true;
            this.UpdateState();
        }

        public void OnPointerExit()
        {
            this.pointerInside = false;
            this.UpdateState();
        }

        private void UpdateState()
        {
            // Example: press inside, drag out and release; the exit raises the graphic, and
            // re-entering while still pressed drops it again.
            if (this.selectable.interactable && this.pointerDown && this.pointerInside)
            {
                // On down
                if (!this.down)
                {
                    this.Drop();
                }
            }
            else
            {
                // On up
                if (this.pointerDown && this.pointerInside)
                {
                    // Reached only when the selectable is not interactable while held inside; the
                    // graphic stays where it is.
                    return;
                }
                else if (this.down)
                {
                    this.Raise();
                }
            }
        }

        private void Drop()
        {
            this.down = true;
            this.graphic.transform.localPosition -= this.offset;
        }

        private void Raise()
        {
            this.down = false;
            this.graphic.transform.localPosition += this.offset;
        }
    }
}
