namespace BELTENIX.Steering {
    /// <summary>
    /// A slot in a priority list whose behaviour can be swapped; empty, it has no opinion.
    /// </summary>
    public class SteeringBehaviourHandle : ISteeringBehavior
    {
        public ISteeringBehavior Target { get; set; }

        public Steering GetSteering(ISteeringAgent agent)
        {
            return Target != null ? Target.GetSteering(agent) : new Steering();
        }
    }
}
