using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// One door of the door graph: the room it is in and the door it leads to.
	/// </summary>
	public class DoorNode : ScriptableObject
	{
		public RoomNode Room;
		public DoorNode Target;
	}
}
