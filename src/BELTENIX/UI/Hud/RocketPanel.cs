using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
	// This is a HUD panel that reflects the amount of Rocket Ammo available.
	// It has images that fill in as ammo is gained.
	public class RocketPanel : MonoBehaviour 
	{
		// The ammo meter fills.
		public Image RocketFill1;
		public Image RocketFill2;
		public Image RocketFill3;

		// Turn the proper meter fill bar on or off to make it appear or disappear.
		public void OnRocketAmmoChanged(int ammo)
		{
			// Each fill shows once ammo reaches its index, so 2 ammo lights fills one and two, and
			// anything above 3 shows all three.
			RocketFill1.enabled = ammo >= 1;
			RocketFill2.enabled = ammo >= 2;
			RocketFill3.enabled = ammo >= 3;
		}

		void OnEnable()
		{
			// Enabling resets the meter to empty until the next ammo update.
			OnRocketAmmoChanged(0);
		}

	}
}
