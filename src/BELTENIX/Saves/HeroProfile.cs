using System;
using System.Collections.Generic;
using System.IO;
using BELTENIX.Items;

namespace BELTENIX.Saves
{
	/// <summary>
	/// What a save slot keeps of the hero: the permanent items, clamped to their caps, the
	/// statistics and the names of the rooms entered.
	/// </summary>
	[Serializable]
	public class HeroProfile : ISaveData
	{
		public Inventory Inventory = new LimitedInventory();
		public Statistics Statistics = new Statistics();
		public HashSet<string> DiscoveredRooms = new HashSet<string>();

		public void Assign(HeroProfile other)
		{
			Inventory.Assign(other.Inventory);
			Statistics.Assign(other.Statistics);
			DiscoveredRooms.Clear();
			DiscoveredRooms.UnionWith(other.DiscoveredRooms);
		}

		public void WriteToSave(BinaryWriter writer)
		{
			AdvancedPlayerPrefs.WriteSaveData(writer, Inventory);
			AdvancedPlayerPrefs.WriteSaveData(writer, Statistics);
			writer.Write(DiscoveredRooms.Count);
			foreach (var room in DiscoveredRooms)
				writer.Write(room);
		}

		public void ReadFromSave(BinaryReader reader)
		{
			Inventory.ReadFromSave(reader);
			Statistics.ReadFromSave(reader);
			DiscoveredRooms.Clear();
			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
				DiscoveredRooms.Add(reader.ReadString());
		}
	}
}
