/*
 * Hurts whatever entity is found in the parent chain of the collider it touches, but only once its
 * boss truck is dead and not yet flashing out, and then starts the truck's flash-out. Reset puts
 * the object on the DrivingProps layer and makes its collider a trigger.
 */
using UnityEngine;

namespace BELTENIX.Driving
{
	[RequireComponent(typeof(Collider2D))]
	public class TruckObstacle : MonoBehaviour
	{
		public BossTruck Truck;

		public int Damage;
		public ImpactSound ImpactSound;

		private void Reset()
		{
			gameObject.layer = LayerMask.NameToLayer("DrivingProps");

			Collider2D collider2D = GetComponent<Collider2D>();
			if (collider2D != null)
			{
				collider2D.isTrigger = true;
			}
		}

		private void OnTriggerStay2D(Collider2D collider)
		{
			Smash(collider);
		}

		private void OnTriggerEnter2D(Collider2D collider)
		{
			Smash(collider);
		}

		private void Smash(Collider2D collider)
		{
			if (!Truck.IsDead() || Truck.FlashingOut)
				return;

			// Smash the player
			Entity entity = collider.GetComponentInParent<Entity>();
			if (entity != null)
			{
				entity.Hurt(gameObject, Damage, DamageType.None, ImpactSound);
			}

			// Flash the truck
			Truck.FlashOut();
		}
	}
}
