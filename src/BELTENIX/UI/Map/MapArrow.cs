/*
 * Points toward an off-screen map room from the edge of the scroll view. Initialize must run after
 * ScrollRectTransform is set: it works out the inner rectangle in which the arrow stays fully
 * visible. Each frame the room's position is converted into the scroll view's local space and
 * clamped into that rectangle. The edge or corner it lands on sets the arrow's rotation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Map
{
    public class MapArrow : MonoBehaviour
    {
        private const float ANGLE_OFFSET = 90f;

        public MapRoom MapRoom;
        public RectTransform ScrollRectTransform;

        private Image image;
        private RectTransform rectTransform;
        private Vector2 min;
        private Vector2 max;

        void Awake()
        {
            rectTransform = GetComponent<RectTransform>();
            image = GetComponentInChildren<Image>();
        }

        public void Initialize()
        {
            Rect rect = ScrollRectTransform.rect;
            // Only the width is used, so the same inset is applied on both axes.
            float halfArrowSize = image.rectTransform.rect.width * 0.5f;

            // Until Initialize runs, min and max stay zero and every position clamps to the
            // origin.
            min = new Vector2(rect.xMin + halfArrowSize, rect.yMin + halfArrowSize);
            max = new Vector2(rect.xMax - halfArrowSize, rect.yMax - halfArrowSize);
        }

        public void UpdatePositionAngle ()
        {
            // Get position in world space
            Vector3 worldPos = MapRoom.transform.TransformPoint(Vector3.zero);
            Vector3 local = ScrollRectTransform.transform.InverseTransformPoint(worldPos);

            // Clamp position to edge of rectangle
            Vector2 clamped;
            clamped.x = Mathf.Clamp(local.x, min.x, max.x);
            clamped.y = Mathf.Clamp(local.y, min.y, max.y);

            // Figure out the rotation
            float angle;

            // Exact float comparison works here because Clamp returns the bound itself when it
            // clamps. Corners get diagonals and edges get right angles, checked right edge first,
            // then top, then left. Example: a room past the top-right corner clamps to max on both
            // axes, giving 45.
            if (clamped.x == max.x)
            {
                if (clamped.y == max.y)
                {
                    angle = 45f;
                }
                else if (clamped.y == min.y)
                {
                    angle = 315f;
                }
                else
                {
                    angle = 0f;
                }
            }
            else if (clamped.y == max.y)
            {
                if (clamped.x == min.x)
                {
                    angle = 135f;
                }
                else
                {
                    angle = 90f;
                }
            }
            else if (clamped.x == min.x)
            {
                if (clamped.y == min.y)
                {
                    angle = 225f;
                }
                else
                {
                    angle = 180f;
                }
            }
            else
            {
                // This branch covers the bottom edge. It is also the result when the point lies
                // inside the rectangle and touches no edge.
                angle = 270f;
            }

            // Example: the top-right case gives 45 + 90 = 135 degrees.
            transform.rotation = Quaternion.Euler(0f, 0f, angle + ANGLE_OFFSET);
            rectTransform.anchoredPosition = clamped;
        }

        void Update()
        {
            UpdatePositionAngle();
        }
    }
}
