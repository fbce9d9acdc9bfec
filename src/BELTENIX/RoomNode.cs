using System.Collections.Generic;
using System.Linq;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Saves;
using UnityEngine;

namespace BELTENIX
{
	/// <summary>
	/// A room of the door graph. Its name is the room's scene name and the sound event posted on
	/// entry.
	/// </summary>
	public class RoomNode : ScriptableObject
	{
		public Zone Zone;
		public GameMode GameMode;
		public List<DoorNode> Doors = new List<DoorNode>();
		public Inventory Secrets = new Inventory();

		/// <summary>
		/// Put in the hero profile when the hero first enters the room.
		/// </summary>
		[ItemID(typeof(Item))]
		public UnityGuid DiscoveredItemID;

		/// <summary>
		/// The map marks the room as a target while any of these is met.
		/// </summary>
		public List<QuestCondition> TargetConditions = new List<QuestCondition>();

		public bool IsDiscovered
		{
			get { return Gameplay.Instance.Hero.HeroProfile.Inventory[DiscoveredItemID] > 0; }
		}

		public bool IsTarget
		{
			get { return TargetConditions.Any(c => c.IsRequirementMet()); }
		}

		public void DiscoveredBy(HeroProfile heroProfile)
		{
			if (DiscoveredItemID.IsValid())
				heroProfile.Inventory[DiscoveredItemID] = 1;
		}
	}
}
