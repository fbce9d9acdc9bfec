/*
 * Builds a steering result that drives an agent toward a goal point supplied by a subclass. The
 * agent moves at full speed outside SlowRadius, slows linearly inside it, and stops within
 * ArriveRadius.
 */
using BELTENIX.Steering;
using UnityEngine;

namespace BELTENIX.Steering {
	public abstract class ApproachSteering : ISteeringBehavior
	{
	    public float SlowRadius;
	    public float ArriveRadius;

	    protected abstract Vector2? GetTargetLocation(ISteeringAgent agent);

	    public Steering GetSteering(ISteeringAgent agent)
	    {
	        Steering steering = new Steering();
	        Vector2? target = GetTargetLocation(agent);

	        if (!target.HasValue)
	        {
	            return steering;
	        }

	        Vector2 desired = target.Value - agent.transform.position.XY();
	        steering.LookDirection = desired;
	        // Inside ArriveRadius the look direction is still set but Velocity is left unset, so
	        // the agent halts facing the target.
	        if (desired.sqrMagnitude <= ArriveRadius * ArriveRadius)
	        {
	            return steering;
	        }

	        float distance = desired.magnitude;
	        float desiredSpeed;

	        if (distance > SlowRadius)
	        {
	            desiredSpeed = agent.MaxSpeed;
	        }
	        else
	        {
	            // Example: MaxSpeed 4, SlowRadius 2 and distance 1 give a speed of 2.
	            desiredSpeed = agent.MaxSpeed * (distance / SlowRadius);
	        }

	        steering.Velocity = desired * (desiredSpeed / distance);
	        return steering;
	    }
	}
}
