using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// Outside the scene's navigation map, heads back to its closest valid point; inside, no opinion.
    /// </summary>
    public class StayInNavigationMesh : ISteeringBehavior
    {
        public Steering GetSteering(ISteeringAgent agent)
        {
            Steering steering = new Steering();
            PolyNav2D map = PolyNav2D.current;
            Vector2 position = agent.transform.position.XY();
            if (map != null && !map.PointIsValid(position))
            {
                steering.Velocity = (map.GetCloserEdgePoint(position) - position).normalized * agent.MaxSpeed;
            }
            return steering;
        }
    }
}
