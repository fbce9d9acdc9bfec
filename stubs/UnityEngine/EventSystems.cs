// Stand-in for Unity's UnityEngine.EventSystems: UIBehaviour, the pointer and drag handler interfaces, event data, EventTrigger, EventSystem and ExecuteEvents (with a plain pointer input for the host and the tests).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.Serialization;

namespace UnityEngine.EventSystems
{
    /// <summary>Base of the UI components: the Unity messages as protected virtuals the subclasses override.</summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }

        public virtual bool IsActive() => isActiveAndEnabled;
    }

    #region Handler interfaces

    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    #endregion

    #region Event data

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is ignored in this stub, which keeps no reference to it, while
        /// Unity stores it in the data, where it backs currentInputModule and selectedObject.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }

        public bool used { get; private set; }

        public void Use() { used = true; }

        public void Reset() { used = false; }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public int pointerId { get; set; } = -1;
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public bool eligibleForClick { get; set; }
        public bool useDragThreshold { get; set; } = true;
        public bool dragging { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject rawPointerPress { get; set; }
        public GameObject pointerDrag { get; set; }
        public List<GameObject> hovered = new List<GameObject>();
    }

    #endregion

    #region EventTrigger

    /// <summary>
    /// Only the pointer and drag kinds exist in this stub, with the same numbers as Unity, whose
    /// enum also has Scroll, Drop, Select, Deselect, Move, Submit, Cancel and others.
    /// </summary>
    public enum EventTriggerType
    {
        PointerEnter = 0,
        PointerExit = 1,
        PointerDown = 2,
        PointerUp = 3,
        PointerClick = 4,
        Drag = 5,
        BeginDrag = 13,
        EndDrag = 14,
    }

    /// <summary>Calls the entries registered for each pointer event the object receives.</summary>
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler,
        IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerClick;
            public TriggerEvent callback = new TriggerEvent();
        }

        [FormerlySerializedAs("delegates")] [SerializeField] private List<Entry> m_Delegates;

        public List<Entry> triggers
        {
            get
            {
                if (m_Delegates == null) m_Delegates = new List<Entry>();
                return m_Delegates;
            }
            set => m_Delegates = value;
        }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (var entry in triggers.ToArray())
                if (entry.eventID == id && entry.callback != null) entry.callback.Invoke(eventData);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public virtual void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
        public virtual void OnPointerDown(PointerEventData eventData) => Execute(EventTriggerType.PointerDown, eventData);
        public virtual void OnPointerUp(PointerEventData eventData) => Execute(EventTriggerType.PointerUp, eventData);
        public virtual void OnPointerClick(PointerEventData eventData) => Execute(EventTriggerType.PointerClick, eventData);
        public virtual void OnBeginDrag(PointerEventData eventData) => Execute(EventTriggerType.BeginDrag, eventData);
        public virtual void OnDrag(PointerEventData eventData) => Execute(EventTriggerType.Drag, eventData);
        public virtual void OnEndDrag(PointerEventData eventData) => Execute(EventTriggerType.EndDrag, eventData);
    }

    #endregion

    #region EventSystem

    /// <summary>The current event system: the selected object and the drag threshold.</summary>
    public class EventSystem : UIBehaviour
    {
        [NonSerialized] private GameObject m_CurrentSelected;

        public static EventSystem current { get; set; }

        public int pixelDragThreshold { get; set; } = 10;

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        /// <summary>
        /// Both overloads only store the object in this stub, and the second ignores its event
        /// data, while Unity also sends deselect to the old object and select to the new one, and
        /// does nothing if the object is already selected.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => m_CurrentSelected = selected;

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) => m_CurrentSelected = selected;

        protected override void OnEnable()
        {
            // This stub holds a single reference: a second enabled system never becomes current,
            // and disabling the current one leaves none. Unity keeps a list of enabled event
            // systems, makes the first one current and falls back to another when it is disabled.
            if (current == null) current = this;
        }

        protected override void OnDisable()
        {
            if (current == this) current = null;
        }

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Engine.ResetHooks.Add(() => current = null);
        }
#pragma warning restore CA2255
    }

    #endregion

    #region ExecuteEvents

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if (!(data is T result)) throw new ArgumentException("Invalid type: " + data?.GetType() + " passed to event expecting " + typeof(T));
            return result;
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, d) => h.OnPointerEnter(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, d) => h.OnPointerExit(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, d) => h.OnPointerDown(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerUpHandler> pointerUpHandler { get; } = (h, d) => h.OnPointerUp(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, d) => h.OnPointerClick(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IBeginDragHandler> beginDragHandler { get; } = (h, d) => h.OnBeginDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IDragHandler> dragHandler { get; } = (h, d) => h.OnDrag(ValidateEventData<PointerEventData>(d));
        public static EventFunction<IEndDragHandler> endDragHandler { get; } = (h, d) => h.OnEndDrag(ValidateEventData<PointerEventData>(d));

        /// <summary>Components of the object that take the event: those implementing T, behaviours only while active and enabled.</summary>
        private static List<T> Handlers<T>(GameObject go) where T : IEventSystemHandler
        {
            var found = new List<T>();
            // A null target gives an empty list here, so Execute and CanHandleEvent return false,
            // while Unity throws ArgumentException for a null GameObject. Release relies on this
            // when pointerPress has been set to null.
            if (go == null || !go.activeInHierarchy) return found;
            foreach (var c in go.GetComponents<Component>())
            {
                if (!(c is T handler)) continue;
                if (c is Behaviour b && !b.isActiveAndEnabled) continue;
                found.Add(handler);
            }
            return found;
        }

        /// <summary>Sends the event to every component of the target that handles it. Returns whether one did.</summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            var handlers = Handlers<T>(target);
            foreach (var handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Sends the event to the first object, from root up through its parents, that handles it, and returns that object.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (Execute(t.gameObject, eventData, callbackFunction)) return t.gameObject;
            return null;
        }

        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler => Handlers<T>(go).Count > 0;

        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            for (Transform t = root != null ? root.transform : null; t != null; t = t.parent)
                if (CanHandleEvent<T>(t.gameObject)) return t.gameObject;
            return null;
        }

        #region Stand-in pointer input

        // Not part of Unity: the part of Unity's touch input module the host and the tests need, with the target
        // named instead of found by a raycast. Press, then Move any number of times (across frames if wanted), then Release.

        /// <summary>Stand-in: a pointer goes down on the target: enter on the target and its parents, then pointer down.</summary>
        public static PointerEventData Press(GameObject target, Vector2 position, int pointerId = -1)
        {
            var data = new PointerEventData(EventSystem.current)
            {
                pointerId = pointerId,
                position = position,
                pressPosition = position,
                eligibleForClick = true,
                clickCount = 1,
                clickTime = Time.unscaledTime,
                rawPointerPress = target,
                pointerEnter = target,
            };
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                data.hovered.Add(t.gameObject);
                Execute(t.gameObject, data, pointerEnterHandler);
            }
            data.pointerPress = ExecuteHierarchy(target, data, pointerDownHandler) ?? GetEventHandler<IPointerClickHandler>(target);
            data.pointerDrag = GetEventHandler<IDragHandler>(target);
            return data;
        }

        /// <summary>Stand-in: the pressed pointer moves; past the drag threshold (EventSystem.pixelDragThreshold, 10 by default) it drags.</summary>
        public static void Move(PointerEventData data, Vector2 position)
        {
            data.delta = position - data.position;
            data.position = position;
            if (data.pointerDrag == null || data.delta.sqrMagnitude == 0f) return;
            if (!data.dragging)
            {
                float threshold = EventSystem.current != null ? EventSystem.current.pixelDragThreshold : 10f;
                if (data.useDragThreshold && (position - data.pressPosition).sqrMagnitude < threshold * threshold) return;
                Execute(data.pointerDrag, data, beginDragHandler);
                data.dragging = true;
            }
            if (data.pointerPress != data.pointerDrag)
            {
                Execute(data.pointerPress, data, pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = null;
            }
            Execute(data.pointerDrag, data, dragHandler);
        }

        /// <summary>Stand-in: the pointer lifts: pointer up, a click if the press is still eligible, end of drag, then exit.</summary>
        public static void Release(PointerEventData data)
        {
            data.delta = Vector2.zero;
            Execute(data.pointerPress, data, pointerUpHandler);
            GameObject clickHandler = GetEventHandler<IPointerClickHandler>(data.rawPointerPress);
            if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
                Execute(data.pointerPress, data, pointerClickHandler);
            if (data.pointerDrag != null && data.dragging)
                Execute(data.pointerDrag, data, endDragHandler);
            data.eligibleForClick = false;
            data.pointerPress = null;
            data.rawPointerPress = null;
            data.dragging = false;
            data.pointerDrag = null;
            foreach (var go in data.hovered.ToArray())
                Execute(go, data, pointerExitHandler);
            data.hovered.Clear();
            data.pointerEnter = null;
        }

        /// <summary>Stand-in: Press and Release at once.</summary>
        public static void Tap(GameObject target, Vector2 position, int pointerId = -1) => Release(Press(target, position, pointerId));

        #endregion
    }

    #endregion
}
