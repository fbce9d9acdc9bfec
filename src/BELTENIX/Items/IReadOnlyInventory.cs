/*
 * Declares a read-only view of item amounts (indexer, item pairs, containment against another
 * inventory), with a Changed event that reports the item, its new amount and the kind of change.
 */
using System.Collections.Generic;

namespace BELTENIX.Items
{
    public delegate void InventoryChangedDelegate(Inventory inventory, ItemData item, int newAmount, InventoryChangedType type);

    public enum InventoryChangedType
    {
        Set,
        Add,
        Subtract,
        Clear,
    }

    public interface IReadOnlyInventory
    {
        event InventoryChangedDelegate Changed;

        int this[ItemData item] { get; }

        IEnumerable<KeyValuePair<ItemData, int>> Items { get; }

        bool Contains(IReadOnlyInventory other);
    }
}
