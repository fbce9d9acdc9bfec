/*
 * Marks a point where battles can spawn enemies, with a gizmo showing its overlap radius in red
 * when Reserved.
 */
using UnityEngine;

namespace BELTENIX.Battles
{
    public class Spawner : MonoBehaviour
    {
        /// <summary>
        /// An enemy closer than this on the XY plane makes the spawner busy for random selection.
        /// </summary>
        public const float OVERLAP_RADIUS = 0.5f;

        public bool Reserved;

        public void OnDrawGizmos()
        {
            var origColor = Gizmos.color;
            if(Reserved)
                Gizmos.color = Color.red;

            Gizmos.DrawIcon(transform.position, "SpawnerIcon.png");
            Gizmos.DrawWireSphere(transform.position, OVERLAP_RADIUS);
            Gizmos.color = origColor;
        }

        /// <summary>
        /// Called with each object spawned here; this base version does nothing.
        /// </summary>
        public virtual void Setup(GameObject spawnedObject)
        {
            
        }
    }
}
