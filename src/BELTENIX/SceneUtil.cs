using UnityEngine;

namespace BELTENIX
{
    public static class SceneUtil
    {
        /// <summary>
        /// A position in the local space of a transform. A screen position (pixels) is taken
        /// through the main camera first.
        /// </summary>
        public static Vector3 PositionInSpace(Vector2 position, bool isScreenPosition, Transform space)
        {
            Vector3 world = isScreenPosition ? Camera.main.ScreenToWorldPoint(position) : (Vector3)position;
            return space.InverseTransformPoint(world);
        }

        public static Vector3 PositionInSpace(Transform target, Transform space)
        {
            return space.InverseTransformPoint(target.position);
        }
    }
}
