using BELTENIX.Items;
using System;

namespace BELTENIX.Items
{
    /// <summary>
    /// Inventory capable of detecting when limited amounts are reached or fall below zero and
    /// clamping them to the appropriate values.
    /// </summary>
    [Serializable]
    public class LimitedInventory : Inventory
    {
        public LimitedInventory()
        {
        }

        /// <summary>
        /// Clamping happens before the base call so listeners only ever see amounts within zero and
        /// the item's max.
        /// </summary>
        protected override void OnChanged(ItemData key, InventoryChangedType type)
        {
            int amount = GetAmountInternal(key);

            if(amount < 0)
            {
                SetAmountInternal(key, 0);
            }
            else
            {
                // The max is asked for with this inventory because some items, such as wallets,
                // derive their cap from what else is owned.
                int maxAmount = key.GetMaxAmount(this);
                if(amount > maxAmount)
                {
                    SetAmountInternal(key, maxAmount);
                }
            }

            base.OnChanged(key, type);
        }
    }
}
