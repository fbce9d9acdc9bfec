using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// Every room of the game and the doors the hero starts and respawns at.
	/// </summary>
	public class DoorGraph : ScriptableObject
	{
		private const string RESOURCE_PATH = "Data/DoorGraph";

		private static DoorGraph instance;

		public RoomNode[] Rooms;
		public DoorNode StartNode;
		public DoorNode DendyTeleportDoor;

		/// <summary>
		/// Loaded from Resources on first use, so it is there even while a scene opened directly
		/// bootstraps.
		/// </summary>
		public static DoorGraph Instance
		{
			get
			{
				if (instance == null)
					instance = Resources.Load<DoorGraph>(RESOURCE_PATH);
				return instance;
			}
		}
	}
}
