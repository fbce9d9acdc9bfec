using UnityEngine;

namespace BELTENIX.Steering {
    /// <summary>
    /// Keyboard and gamepad movement: the Horizontal and Vertical axes, at most length 1, times
    /// MaxSpeed. Without input, no opinion.
    /// </summary>
    public class InputSteering : ISteeringBehavior
    {
        public Steering GetSteering(ISteeringAgent agent)
        {
            Vector2 input = Vector2.ClampMagnitude(new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical")), 1f);
            if (input == Vector2.zero)
            {
                return new Steering();
            }
            return new Steering { LookDirection = input, Velocity = input * agent.MaxSpeed };
        }
    }
}
