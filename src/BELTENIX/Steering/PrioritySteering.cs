using System.Collections.Generic;

namespace BELTENIX.Steering {
    /// <summary>
    /// Asks its behaviours in the order they were added: the velocity comes from the first one with a
    /// velocity, the look direction from the first one with a look direction.
    /// </summary>
    public class PrioritySteering : ISteeringBehavior
    {
        private readonly List<ISteeringBehavior> behaviours = new List<ISteeringBehavior>();

        public void AddBehaviour(ISteeringBehavior behaviour)
        {
            behaviours.Add(behaviour);
        }

        public Steering GetSteering(ISteeringAgent agent)
        {
            Steering result = new Steering();
            foreach (ISteeringBehavior behaviour in behaviours)
            {
                if (result.Velocity.HasValue && result.LookDirection.HasValue)
                    break;
                if (behaviour == null)
                    continue;
                Steering steering = behaviour.GetSteering(agent);
                if (!result.Velocity.HasValue)
                    result.Velocity = steering.Velocity;
                if (!result.LookDirection.HasValue)
                    result.LookDirection = steering.LookDirection;
            }
            return result;
        }
    }
}
