/*
 * Item data that carries only an item ID and allows an unlimited amount; reading it from the
 * database or writing it there throws InvalidOperationException.
 */
using System;
using System.IO;

namespace BELTENIX.Items
{
    public class PlaceholderItemData : ItemData
    {
        public PlaceholderItemData(UnityGuid itemId)
        {
            ItemID = itemId;
        }

        public override int GetMaxAmount(IReadOnlyInventory inventory)
        {
            // No int amount can be greater than int.MaxValue, so no inventory is ever over this
            // item's limit.
            return int.MaxValue;
        }

        public override void ReadFromDatabase(BinaryReader reader)
        {
            throw new InvalidOperationException();
        }

        public override void WriteToDatabase(BinaryWriter writer)
        {
            throw new InvalidOperationException();
        }
    }
}
