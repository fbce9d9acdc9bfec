/*
 * A steering behaviour that sets only a look direction, toward the hero whenever gameplay and a
 * hero exist.
 */
namespace BELTENIX.Steering {
    /// <summary>
    /// Faces the hero; says nothing about velocity.
    /// </summary>
    public class LookAtHero : ISteeringBehavior
    {
        public Steering GetSteering(ISteeringAgent agent)
        {
            Steering steering = new Steering();
            if (Gameplay.Instance != null && Gameplay.Instance.Hero != null)
            {
                // Not normalized: its length is the XY distance to the hero.
                steering.LookDirection = (Gameplay.Instance.Hero.transform.position - agent.transform.position).XY();
            }
            return steering;
        }
    }
}
