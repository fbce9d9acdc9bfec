using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// What a behaviour asks of its agent. A null member means no opinion, so a behaviour further down
    /// a PrioritySteering decides it.
    /// </summary>
    public struct Steering
    {
        public Vector2? Velocity;
        public Vector2? LookDirection;
    }
}
