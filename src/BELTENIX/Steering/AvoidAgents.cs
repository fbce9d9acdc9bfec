/*
 * A steering behaviour that pushes an agent away from every active agent within Radius, working
 * only in the XY plane.
 */
using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// Moves away from every other agent closer than Radius, at full speed; with none that close, no
    /// opinion.
    /// </summary>
    public class AvoidAgents : ISteeringBehavior
    {
        public float Radius;

        public AvoidAgents(float radius)
        {
            Radius = radius;
        }

        public Steering GetSteering(ISteeringAgent agent)
        {
            Steering steering = new Steering();
            Vector2 position = agent.transform.position.XY();
            Vector2 away = Vector2.zero;
            foreach (SteeringAgent other in SteeringAgent.Active)
            {
                if (other == null || ReferenceEquals(other, agent))
                    continue;
                Vector2 offset = position - other.transform.position.XY();
                // Squared distances avoid a square root, and an agent exactly at Radius does not
                // count. Offsets are summed unweighted, so neighbours at (1,0) and (-1,0) cancel
                // and the agent gets no velocity.
                if (offset.sqrMagnitude < Radius * Radius)
                    away += offset;
            }
            if (away != Vector2.zero)
            {
                steering.Velocity = away.normalized * agent.MaxSpeed;
            }
            return steering;
        }
    }
}
