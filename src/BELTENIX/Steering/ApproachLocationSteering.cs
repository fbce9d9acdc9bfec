/*
 * Supplies a fixed TargetLocation point as the goal for the inherited approach steering.
 */
using UnityEngine;

namespace BELTENIX.Steering {
    public class ApproachLocationSteering : ApproachSteering
    {
        public Vector2 TargetLocation;

        protected override Vector2? GetTargetLocation(ISteeringAgent agent)
        {
            return TargetLocation;
        }
    }
}
