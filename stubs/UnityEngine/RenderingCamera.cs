// Stand-in for Unity's Camera, as data: which camera is main, and the orthographic maths between world, viewport and screen.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An orthographic camera looking along its transform's forward. Only orthographic projection is modelled: the
    /// conversions use it whatever <see cref="orthographic"/> says.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public Camera()
        {
            cameras.Add(this);
        }

        /// <summary>The first enabled camera on an active object tagged "MainCamera", else the first enabled active camera.</summary>
        public static Camera main
        {
            get
            {
                cameras.RemoveAll(c => c.isDestroyed);
                Camera first = null;
                foreach (var c in cameras)
                {
                    if (!c.isActiveAndEnabled) continue;
                    if (c.CompareTag("MainCamera")) return c;
                    if (first == null) first = c;
                }
                return first;
            }
        }

        /// <summary>Stand-in default: true, as a 2D game's camera is.</summary>
        public bool orthographic { get; set; } = true;

        /// <summary>Half the height of the view, in world units.</summary>
        public float orthographicSize { get; set; } = 5f;

        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);

        public int cullingMask { get; set; } = -1;

        public float depth { get; set; }

        /// <summary>The part of the screen drawn to, in viewport units (0 to 1).</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect => new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height);

        public int pixelWidth => Mathf.RoundToInt(pixelRect.width);

        public int pixelHeight => Mathf.RoundToInt(pixelRect.height);

        /// <summary>Width over height of the part of the screen drawn to.</summary>
        public float aspect => pixelRect.height > 0f ? pixelRect.width / pixelRect.height : 1f;

        #region Conversions

        /// <summary>Viewport x and y run from 0 to 1 across the view; z is the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            return new Vector3(0.5f + local.x / (2f * halfWidth), 0.5f + local.y / (2f * halfHeight), local.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfHeight = orthographicSize, halfWidth = orthographicSize * aspect;
            var local = new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>Screen x and y are pixels from the bottom-left of the screen; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreen(WorldToViewportPoint(position));

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewport(position));

        private Vector3 ViewportToScreen(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        private Vector3 ScreenToViewport(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        #endregion
    }
}
