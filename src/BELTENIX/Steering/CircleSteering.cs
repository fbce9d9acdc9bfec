using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// Goes round CircleCenter, counterclockwise or clockwise when InvertDirection, heading back into
    /// the ring CircleThickness wide at CircleRadius whenever it strays out of it, and faces the centre.
    /// </summary>
    public class CircleSteering : ISteeringBehavior
    {
        public bool InvertDirection;
        public float CircleRadius;
        public float CircleThickness;
        public Vector2 CircleCenter;

        public Steering GetSteering(ISteeringAgent agent)
        {
            Vector2 offset = agent.transform.position.XY() - CircleCenter;
            float distance = offset.magnitude;
            Vector2 outward = distance > 0f ? offset / distance : Vector2.right;
            Vector2 direction = new Vector2(-outward.y, outward.x) * (InvertDirection ? -1f : 1f);
            float error = CircleRadius - distance;
            if (Mathf.Abs(error) > CircleThickness * 0.5f)
            {
                direction += outward * Mathf.Sign(error);
            }
            return new Steering { Velocity = direction.normalized * agent.MaxSpeed, LookDirection = -offset };
        }
    }
}
