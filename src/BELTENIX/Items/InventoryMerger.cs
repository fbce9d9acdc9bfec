using System;
using System.Collections.Generic;
using System.Linq;

namespace BELTENIX.Items
{
    /// <summary>
    /// Merges multiple inventories into one read-only combined inventory view.
    /// </summary>
    public class InventoryMerger : IReadOnlyInventory
    {
        /// <summary>
        /// List of source inventories.
        /// </summary>
        private List<IReadOnlyInventory> inventories = new List<IReadOnlyInventory>();

        /// <summary>
        /// Indicates whether the combined amounts should be clamped between zero
        /// and the maximum computed by each ItemData.
        /// </summary>
        private bool enforceMaximum;

        public event InventoryChangedDelegate Changed;

        public InventoryMerger(bool enforceMaximum)
        {
            this.enforceMaximum = enforceMaximum;
        }

        /// <summary>
        /// Each item appears once, even when held by several sources, with the merged and possibly
        /// clamped total.
        /// </summary>
        public IEnumerable<KeyValuePair<ItemData, int>> Items
            => inventories.SelectMany(inv => inv.Items)
                          .GroupBy(pair => pair.Key)
                          .Select(group => new KeyValuePair<ItemData, int>(group.Key, this[group.Key]));

        /// <summary>
        /// Get the amount stored in all inventories for the specified item.
        /// </summary>
        /// <param name="key">Key to read.</param>
        public int this[ItemData key]
        {
            get
            {
                if (key == null)
                {
                    UnityEngine.Debug.LogError("Attempting to get inventory amount for a null key.");
                    return 0;
                }

                int amount = 0;
                foreach (var inventory in inventories)
                    amount += inventory[key];
                // With sources holding 3 and 4 and a maximum of 5, the sum 7 clamps to 5. A sum of
                // -2 clamps to 0.
                return enforceMaximum ? Math.Max(0, Math.Min(key.GetMaxAmount(this), amount)) : amount;
            }
        }

        public int this[UnityGuid key]
        {
            get
            {
                // An unknown or invalid ID gives null, which logs an error and yields 0.
                return this[ItemDatabase.Instance.GetItem(key)];
            }
        }

        public bool IsAtMax(ItemData key)
        {
            return this[key] >= key.GetMaxAmount(this);
        }

        /// <summary>
        /// Check whether the internal sum of inventories is greater
        /// or equal to the items in another inventory.
        /// </summary>
        public bool Contains(IReadOnlyInventory other)
        {
            foreach (var item in other.Items)
            {
                if (this[item.Key] < item.Value)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Register another read only inventory in the merge.
        /// </summary>
        public void AddInventory(IReadOnlyInventory other)
        {
            inventories.Add(other);
            // Every source notice is forwarded through this merger.
            other.Changed += OnInventoryMergeChanged;
        }

        private void OnInventoryMergeChanged(Inventory inventory, ItemData item, int newAmount, InventoryChangedType type)
        {
            // The sender is still the source inventory, but the amount is the recomputed merged
            // total, not the source's own amount.
            Changed?.Invoke(inventory, item, this[item], type);
        }
    }
}
