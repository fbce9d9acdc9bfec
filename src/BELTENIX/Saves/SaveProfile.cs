using System;
using System.IO;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using UnityEngine;

namespace BELTENIX.Saves
{
	[Serializable]
	public class SaveProfile : ISaveData
	{
		public HeroProfile HeroProfile = new HeroProfile();
		public DropManager DropManager = new DropManager();

		/// <summary>
		/// Completion in percent: each item with a save weight counts by the share of its maximum
		/// the hero holds.
		/// </summary>
		public float GetSavePercentCompletion()
		{
			float total = 0f;
			float done = 0f;
			foreach (var item in ItemDatabase.Instance.GetItemsOfType<SimpleItemData>())
			{
				if (item.SavePercentWeight <= 0 || item.MaxAmount <= 0)
					continue;
				total += item.SavePercentWeight;
				done += item.SavePercentWeight * Mathf.Min(HeroProfile.Inventory[item], item.MaxAmount) / (float)item.MaxAmount;
			}
			return total > 0f ? 100f * done / total : 0f;
		}

		/// <summary>
		/// Copies another profile into this one, keeping this one's objects, which the game may
		/// be holding.
		/// </summary>
		public void Assign(SaveProfile other)
		{
			HeroProfile.Assign(other.HeroProfile);
			DropManager.Assign(other.DropManager);
		}

		public void WriteToSave(BinaryWriter writer)
		{
			AdvancedPlayerPrefs.WriteSaveData(writer, HeroProfile);
			AdvancedPlayerPrefs.WriteSaveData(writer, DropManager);
		}

		public void ReadFromSave(BinaryReader reader)
		{
			HeroProfile.ReadFromSave(reader);
			DropManager.ReadFromSave(reader);
		}
	}
}
