// Stand-in for Unity's UnityEngine.UI controls as data plus their events: Selectable, Button, Toggle, Slider and ScrollRect.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition
        {
            None = 0,
            ColorTint = 1,
            SpriteSwap = 2,
            Animation = 3,
        }

        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;
        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [NonSerialized] private bool isPointerInside;
        [NonSerialized] private bool isPointerDown;

        public bool interactable
        {
            get => m_Interactable;
            set => m_Interactable = value;
        }

        public Graphic targetGraphic
        {
            get => m_TargetGraphic;
            set => m_TargetGraphic = value;
        }

        public Transition transition
        {
            get => m_Transition;
            set => m_Transition = value;
        }

        public Image image
        {
            get => m_TargetGraphic as Image;
            set => m_TargetGraphic = value;
        }

        /// <summary>Interactable, and no CanvasGroup in the parents (up to one that ignores its parents) forbids it.</summary>
        public virtual bool IsInteractable()
        {
            if (!m_Interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (var group in t.GetComponents<CanvasGroup>())
                {
                    if (!group.enabled) continue;
                    if (!group.interactable) return false;
                    if (group.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (IsInteractable()) Select();
            // The pointer flags are only stored. Unlike Unity, no colour tint, sprite swap or
            // animation is applied, and selection does not depend on a navigation mode.
            isPointerDown = true;
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            isPointerDown = false;
        }

        public virtual void OnPointerEnter(PointerEventData eventData) { isPointerInside = true; }

        public virtual void OnPointerExit(PointerEventData eventData) { isPointerInside = false; }

        protected override void OnDisable()
        {
            isPointerInside = false;
            isPointerDown = false;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick
        {
            get => m_OnClick;
            set => m_OnClick = value;
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            Press();
        }

        /// <summary>Stand-in helper (private in Unity): clicks the button, firing onClick if it is active and interactable.</summary>
        public void Press()
        {
            if (!IsActive() || !IsInteractable()) return;
            m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public Graphic graphic;
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn;

        /// <summary>Setting a new value fires onValueChanged.</summary>
        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                // The graphic is not faded in or out and no toggle group is involved, unlike
                // Unity.
                m_IsOn = value;
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            if (!IsActive() || !IsInteractable()) return;
            isOn = !isOn;
        }
    }

    /// <summary>
    /// Unlike Unity's slider, this one has no handle, direction or drag handling, so the value
    /// moves only through its properties.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        [SerializeField] private RectTransform m_FillRect;
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private bool m_WholeNumbers;
        [SerializeField] private float m_Value;
        [SerializeField] private SliderEvent m_OnValueChanged = new SliderEvent();

        public RectTransform fillRect
        {
            get => m_FillRect;
            set => m_FillRect = value;
        }

        public float minValue
        {
            get => m_MinValue;
            set { m_MinValue = value; Set(m_Value); }
        }

        public float maxValue
        {
            get => m_MaxValue;
            set { m_MaxValue = value; Set(m_Value); }
        }

        public bool wholeNumbers
        {
            get => m_WholeNumbers;
            set { m_WholeNumbers = value; Set(m_Value); }
        }

        /// <summary>Kept between minValue and maxValue (rounded with wholeNumbers); a new value fires onValueChanged.</summary>
        public virtual float value
        {
            get => m_WholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value);
        }

        public float normalizedValue
        {
            get => Mathf.Approximately(m_MinValue, m_MaxValue) ? 0f : Mathf.InverseLerp(m_MinValue, m_MaxValue, value);
            set => this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value);
        }

        public SliderEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        private void Set(float input)
        {
            float clamped = Mathf.Clamp(input, m_MinValue, m_MaxValue);
            if (m_WholeNumbers) clamped = Mathf.Round(clamped);
            if (m_Value == clamped) return;
            // fillRect is left as it is, unlike Unity, which moves its anchors to show the value.
            m_Value = clamped;
            m_OnValueChanged.Invoke(clamped);
        }
    }

    /// <summary>
    /// Content moved inside a viewport: by normalizedPosition, or by dragging (pointer positions, in screen pixels, are
    /// taken as world positions, as on a screen-space overlay canvas). Unless Unrestricted, content is kept covering the
    /// viewport. No inertia: velocity is data.
    /// </summary>
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public enum MovementType
        {
            Unrestricted = 0,
            Elastic = 1,
            Clamped = 2,
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2> { }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2 m_Velocity;
        [NonSerialized] private bool m_Dragging;
        [NonSerialized] private Vector2 m_PointerStartCursor;
        [NonSerialized] private Vector3 m_ContentStartPosition;

        public RectTransform content
        {
            get => m_Content;
            set => m_Content = value;
        }

        public RectTransform viewport
        {
            get => m_Viewport;
            set => m_Viewport = value;
        }

        public bool horizontal
        {
            get => m_Horizontal;
            set => m_Horizontal = value;
        }

        public bool vertical
        {
            get => m_Vertical;
            set => m_Vertical = value;
        }

        public MovementType movementType
        {
            get => m_MovementType;
            set => m_MovementType = value;
        }

        public Vector2 velocity
        {
            get => m_Velocity;
            set => m_Velocity = value;
        }

        public ScrollRectEvent onValueChanged
        {
            get => m_OnValueChanged;
            set => m_OnValueChanged = value;
        }

        public void StopMovement() { m_Velocity = Vector2.zero; }

        private RectTransform ViewRect => m_Viewport != null ? m_Viewport : (RectTransform)transform;

        /// <summary>The viewport's rect and the content's corners, both in the viewport's space.</summary>
        private void GetBounds(out Rect view, out Rect contentBounds)
        {
            var viewRect = ViewRect;
            view = viewRect.rect;
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (var corner in corners)
            {
                Vector2 p = viewRect.InverseTransformPoint(corner);
                min = Vector2.Min(min, p);
                max = Vector2.Max(max, p);
            }
            contentBounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        private float GetNormalized(int axis)
        {
            if (m_Content == null) return 0f;
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            if (hidden <= 0f) return view.min[axis] > bounds.min[axis] ? 1f : 0f;
            return (view.min[axis] - bounds.min[axis]) / hidden;
        }

        private void SetNormalized(float value, int axis)
        {
            if (m_Content == null) return;
            GetBounds(out Rect view, out Rect bounds);
            float hidden = bounds.size[axis] - view.size[axis];
            Vector2 offset = Vector2.zero;
            offset[axis] = view.min[axis] - value * hidden - bounds.min[axis];
            MoveContent(offset);
        }

        /// <summary>An offset in the viewport's space, in the space the content's position is in.</summary>
        private Vector3 ToContentSpace(Vector2 viewOffset)
        {
            Vector3 world = ViewRect.TransformVector(viewOffset);
            return m_Content.parent != null ? m_Content.parent.InverseTransformVector(world) : world;
        }

        /// <summary>Moves the content by an offset in the viewport's space and reports the new position.</summary>
        private void MoveContent(Vector2 viewOffset)
        {
            if (viewOffset == Vector2.zero) return;
            m_Content.localPosition += ToContentSpace(viewOffset);
            m_OnValueChanged.Invoke(normalizedPosition);
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalized(0);
            set => SetNormalized(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalized(1);
            set => SetNormalized(value, 1);
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalized(value.x, 0);
                SetNormalized(value.y, 1);
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            m_Velocity = Vector2.zero;
            m_PointerStartCursor = ViewRect.InverseTransformPoint(eventData.position);
            m_ContentStartPosition = m_Content.localPosition;
            m_Dragging = true;
        }

        /// <summary>The content follows the pointer from where the drag began.</summary>
        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            Vector2 offset = (Vector2)ViewRect.InverseTransformPoint(eventData.position) - m_PointerStartCursor;
            if (!m_Horizontal) offset.x = 0f;
            if (!m_Vertical) offset.y = 0f;
            Vector3 before = m_Content.localPosition;
            m_Content.localPosition = m_ContentStartPosition + ToContentSpace(offset);
            // Elastic is clamped here just like Clamped, with no stretch past the edges. Unity
            // instead lets elastic content be pulled beyond the viewport and then springs it back.
            if (m_MovementType != MovementType.Unrestricted) m_Content.localPosition += ToContentSpace(ClampOffset());
            if (m_Content.localPosition != before) m_OnValueChanged.Invoke(normalizedPosition);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        /// <summary>The offset that brings the content back to cover the viewport (a smaller content is padded around its pivot).</summary>
        private Vector2 ClampOffset()
        {
            GetBounds(out Rect view, out Rect bounds);
            Vector2 offset = Vector2.zero;
            for (int axis = 0; axis < 2; axis++)
            {
                float min = bounds.min[axis], max = bounds.max[axis];
                float missing = view.size[axis] - (max - min);
                if (missing > 0f)
                {
                    min -= missing * m_Content.pivot[axis];
                    max += missing * (1f - m_Content.pivot[axis]);
                }
                if (min > view.min[axis]) offset[axis] = view.min[axis] - min;
                else if (max < view.max[axis]) offset[axis] = view.max[axis] - max;
            }
            return offset;
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            m_Velocity = Vector2.zero;
        }
    }
}
