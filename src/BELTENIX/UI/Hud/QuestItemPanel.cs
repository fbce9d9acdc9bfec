using UnityEngine;
using BELTENIX.Items;
using System.Linq;

namespace BELTENIX.UI.Hud
{
	// Reusable ItemPanel that observes the Quest Target Inventory and displays what items
	// still need to be completed to finish the quest.
	public class QuestItemPanel : ItemPanel 
	{
		// Handle initialization and subscription for live changes to the quest target inventory
		protected override void Start()
		{
			base.Start();
			Gameplay.Instance.QuestTargetInventory.Changed += OnQuestTargetInventoryChanged;
			
			// The first draw happens after base.Start, which used the serialized item, and
			// replaces it with the quest target.
			UpdateDisplay(0);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			Gameplay.Instance.QuestTargetInventory.Changed -= OnQuestTargetInventoryChanged;
		}

		// Show this item panel with the Icon and item name or amount.
		// Change the color depending on maxed status
		public override void UpdateDisplay(int amount)
		{
			// The panel ignores the amount passed in and recomputes everything from the first
			// quest target.
			ItemData itemData = GetFirstTargetItemData();
			if(itemData != null)
			{
				// Make sure we're active
				this.gameObject.SetActive(true);

				// Reset the item info setup right off the top
				ItemUIInfo = itemData.GameObject.GetComponent<UIInfo>();

				// This method ignores the serialized value of ItemUIInfo, so we need to grab the new data
				// and display the icon
				if(Icon != null)
				{
					Icon.enabled = true;
			
					Icon.sprite = ItemUIInfo.Icon;
					if (SetNativeSize) {
						Icon.SetNativeSize ();
					}
				}

				// Now do the amount
				base.UpdateDisplay(InventoryListener[itemData]);

				// Overrides the base colour: maxed only when the held amount equals the target
				// exactly.
				AmountLabel.color = InventoryListener[itemData] == Gameplay.Instance.QuestTargetInventory[itemData] ? LabelColorMaxed : LabelColorNormal;
			}
			else
			{
				// Nothing to display if the player lost the target
				gameObject.SetActive(false);
			}
		}

		// Display like "2 / 4"
		protected override string GetLabelString(int amount) 
		{
			// For example, 2 held of a target of 4 shows "2/4".
			return amount.ToString() + "/" + GetQuestTargetInventoryMax().ToString();
		}

		// Item changed in the quest target inventory
		private void OnQuestTargetInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
		{
			UpdateDisplay(amount);
		}

		// Convenience property to adjust my item's amount to "out of" the target
		private int GetQuestTargetInventoryMax()
		{
			return Gameplay.Instance.QuestTargetInventory[GetFirstTargetItemData()];
		}

		// Convenience wrapper
		private ItemData GetFirstTargetItemData()
		{
			// Just get the first item that the quest target inventory has
			foreach(ItemData data in Gameplay.Instance.QuestTargetInventory.Items.Select(kvp => kvp.Key))
			{
				return data;
			}

			return null;
		}
	}
}
