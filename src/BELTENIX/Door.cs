using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// A room's end of a DoorNode. The hero walking into its trigger is taken to the target door,
	/// unless a running battle has locked the doors.
	/// </summary>
	[RequireComponent(typeof(Collider2D))]
	public class Door : MonoBehaviour
	{
		public DoorNode Node;

		/// <summary>
		/// Where the hero stands outside the door and where he walks to inside the room, relative to
		/// the door.
		/// </summary>
		public Vector2 LocalOutsideLocation;
		public Vector2 LocalInsideLocation;

		private bool battleLocked;

		public Vector2 OutsideLocation
		{
			get { return transform.TransformPoint(LocalOutsideLocation); }
		}

		public Vector2 InsideLocation
		{
			get { return transform.TransformPoint(LocalInsideLocation); }
		}

		public static void SetAllBattleLocked(bool locked)
		{
			foreach (var door in FindObjectsOfType<Door>())
				door.battleLocked = locked;
		}

		void Reset()
		{
			GetComponent<Collider2D>().isTrigger = true;
			gameObject.layer = LayerMask.NameToLayer("HeroTrigger");
		}

		void OnTriggerEnter2D(Collider2D other)
		{
			var hero = Gameplay.Instance.Hero;
			// Walks through doors during a transition (out of the door just exited) do not count.
			if (!battleLocked && other.GetComponentInParent<Hero>() == hero && hero.TransitionState == Hero.TransitionType.None)
				Gameplay.Instance.Navigator.EnterDoor(hero, this);
		}
	}
}
