using BELTENIX.Battles;
using BELTENIX.Depth;
using UnityEngine;

namespace BELTENIX.Battles
{
    /// <summary>
    /// Marks the floor position of a post for a battle barrier. 
    /// </summary>
    [RequireComponent(typeof(DepthInfo))]
    public class BattleBarrierPost : MonoBehaviour
    {
        public Transform BeamTarget;

        public Vector2 FloorPosition
        {
            get
            {
                // The floor position is the DepthInfo anchor in world space, not the transform
                // position.
                return GetComponent<DepthInfo>().Anchor;
            }
        }
    }
}
