using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// World points that FollowLine walks an enemy along: in order and round again, in reverse, or
    /// back and forth, pausing PauseDuration seconds at an end.
    /// </summary>
    public class RiderPath : MonoBehaviour
    {
        public enum MoveType
        {
            Loop,
            Backwards,
            BackAndForth
        }

        public MoveType Type;
        public Vector2[] Points;
        public float PauseDuration;
    }
}
