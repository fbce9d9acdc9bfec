/*
 * Each behaviour turns an agent into one Steering result.
 */
namespace BELTENIX.Steering {
    public interface ISteeringBehavior
    {
        Steering GetSteering(ISteeringAgent agent);
    }
}
