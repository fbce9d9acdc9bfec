/*
 * Slows a SteeringAgent while it is inside the hazard by multiplying its MaxSpeed by SlowRate on
 * start and dividing by it on end. With SlowRate 0.5, a MaxSpeed of 4 drops to 2 and returns to 4.
 * Ticks do nothing.
 */
using BELTENIX.Steering;
using UnityEngine;

namespace BELTENIX.Hazards
{
	public class Slow : Hazard<IDamageable>
	{
		[SerializeField]
		public float SlowRate = 0.5f;

		#region implemented abstract members of Hazard
		protected override void HazardStart (Hazard<IDamageable>.Entry entry)
		{
			if (entry.Interface as Component != null) {
				var steeringAgent = entry.Interface.gameObject.GetComponent<SteeringAgent>();
				if (steeringAgent != null)
					steeringAgent.MaxSpeed *= SlowRate;
			}
		}

		protected override void HazardEnd (Hazard<IDamageable>.Entry entry)
		{
			if (entry.Interface as Component != null) {
				var steeringAgent = entry.Interface.gameObject.GetComponent<SteeringAgent>();
				if (steeringAgent != null)
					steeringAgent.MaxSpeed /= SlowRate;
			}
		}

		protected override void HazardTick (Hazard<IDamageable>.Entry entry)
		{
		}
		#endregion
	}
}
