/*
 * Feeds Target's current XY position to the inherited approach steering; a null Target yields no
 * goal.
 */
using UnityEngine;

namespace BELTENIX.Steering {
    public class ApproachObjectSteering : ApproachSteering
    {
        public Transform Target;

        protected override Vector2? GetTargetLocation(ISteeringAgent agent)
        {
            return Target != null ? Target.position.XY() : new Vector2?();
        }
    }
}
