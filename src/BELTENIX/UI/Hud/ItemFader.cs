/*
 * Calls the fader's Resume(false) at Start and again whenever the merged inventory reports a
 * change to the item matching ItemID.
 */
using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
	public class ItemFader : Fader
	{
		[ItemID(typeof(Item))]

		public UnityGuid ItemID;

		protected void Start()
		{
			Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
			Resume(false);
		}

		protected void OnDestroy()
		{
			// Pairs with the Start subscription so a destroyed fader stops receiving inventory
			// events.
			Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
		}

		private void OnInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
		{
			if (key.ItemID == ItemID)
				Resume(false);
		}
	}
}
