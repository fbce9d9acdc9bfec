/*
 * Puts each spawned object under the driving grid, gives its navigator a starting lane (the hero's
 * current lane when UseHeroLane is set) and slot, and runs its Setup as a spawn.
 */
using UnityEngine;
using BELTENIX.Battles;

namespace BELTENIX.Driving
{
	public class DrivingSpawner : Spawner
	{
		public int Lane;
		public int Slot;
		public bool UseHeroLane;

		public override void Setup(GameObject spawnedObject)
		{
			base.Setup(spawnedObject);

			if(UseHeroLane)
			{
				Lane = HeroCar.Instance.DrivingGridNavigator.Lane;
			}

			spawnedObject.transform.parent = DrivingTarget.Instance.transform;
			var navigator = spawnedObject.GetComponent<DrivingGridNavigator>();
			navigator.StartingLane = Lane;
			navigator.StartingSlot = Slot;
			navigator.Setup(true);
		}

	}
}
