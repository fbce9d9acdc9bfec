/*
 * Gives rocket ammo to a hero car that touches this trigger, then removes the pickup.
 */
using UnityEngine;
using BELTENIX.Items.Pickups;

namespace BELTENIX.Driving
{
	public class RocketPickup : MonoBehaviour
	{
		public int Rockets = 1;

		void OnTriggerEnter2D(Collider2D other)
		{
			// The search starts at the touching collider and goes up its parents, so a child
			// collider of the car also counts.
			HeroCar hero = other.GetComponentInParent<HeroCar>();
			if (hero != null)
			{
				Audio.PostEvent ("PickUp_Rocket", transform.parent.gameObject);
				hero.RocketAmmo += Rockets;
                UnityEngine.Object.Destroy(transform.parent.gameObject); //Destroy the parent because we are the child
			}
		}
	}
}
