using System;
using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// Walks to a destination that is set again every tick. A destination off the navigation map is
    /// moved to its closest valid point; the callback given with it hears true once the agent is
    /// within ArriveRadius.
    /// </summary>
    public class FollowPath : ApproachSteering
    {
        private Vector2? destination;
        private Action<bool> finished;

        public void SetDestination(Vector2 from, Vector2 to, Action<bool> onFinished = null)
        {
            PolyNav2D map = PolyNav2D.current;
            if (map != null && !map.PointIsValid(to))
            {
                to = map.GetCloserEdgePoint(to);
            }
            destination = to;
            finished = onFinished;
            if (onFinished != null && (to - from).sqrMagnitude <= ArriveRadius * ArriveRadius)
            {
                finished = null;
                onFinished(true);
            }
        }

        protected override Vector2? GetTargetLocation(ISteeringAgent agent)
        {
            // A destination set once (not every tick) still hears of the arrival.
            if (finished != null && (destination.Value - agent.transform.position.XY()).sqrMagnitude <= ArriveRadius * ArriveRadius)
            {
                var onFinished = finished;
                finished = null;
                onFinished(true);
            }
            return destination;
        }
    }
}
