using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELTENIX.Saves;
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Amounts are keyed by ItemData, whose equality uses only the item ID. A zero amount is never
    /// kept as a key. The entries list is only a staging form: it is filled by deserialization or
    /// OnBeforeSerialize, and cleared once IDs are resolved against the item database.
    /// </summary>
    [Serializable]
    public class Inventory : IReadOnlyInventory, ISerializationCallbackReceiver, ISaveData
    {
        public event InventoryChangedDelegate Changed;

        protected Dictionary<ItemData, int> amountsPerItem = new Dictionary<ItemData, int>();
        [SerializeField]
        private List<Entry> entries;
        // Set while entries is only OnBeforeSerialize's copy of the amounts, not entries waiting
        // for the database.
        private bool entriesSerialized;

        public IEnumerable<KeyValuePair<ItemData, int>> Items => amountsPerItem;

        private HashSet<ItemData> batchedNotifications = new HashSet<ItemData>();

        public int this[ItemData key]
        {
            get
            {
                return GetAmountInternal(key);
            }
            set
            {
                // A notice is raised only when the stored amount really changes, so assigning the
                // current amount is silent.
                var changed = SetAmountInternal(key, value);
                if (changed)
                    OnChanged(key, InventoryChangedType.Set);
            }
        }

        private static readonly ItemData tempItemData = new SimpleItemData();
        public int this[UnityGuid key]
        {
            get
            {
                // This shared instance is only a lookup key. Equality and hashing use the ID
                // alone, so it matches whatever stored item has that ID.
                tempItemData.ItemID = key;
                return this[tempItemData];
            }
            set
            {
                // An unknown or invalid ID resolves to null, which logs an error and leaves the
                // inventory unchanged.
                this[ItemDatabase.Instance.GetItem(key)] = value;
            }
        }

        public int ItemCount => amountsPerItem.Count;

        protected int GetAmountInternal(ItemData key)
        {
            if (key == null)
            {
                Debug.LogError("Attempting to get inventory amount for a null item.");
                return 0;
            }
            if (!amountsPerItem.TryGetValue(key, out var amount))
                return 0;
            return amount;
        }

        /// <summary>
        /// Set the amount for the provided item.
        /// </summary>
        /// <param name="key">Item to change.</param>
        /// <param name="value">New stored amount.</param>
        /// <returns>Whether the new value is different from the old one.</returns>
        protected bool SetAmountInternal(ItemData key, int value)
        {
            if (key == null)
            {
                Debug.LogError("Trying to set null item in inventory");
                return false;
            }
            // We're storing everything in a dictionary, so a value of zero means there's
            // nothing stored, so let's just remove the item in this case.
            if (value == 0)
                return amountsPerItem.Remove(key);

            // Read before overwriting so the return value can tell whether the amount differed.
            // Negative amounts are stored as given.
            var currentValue = GetAmountInternal(key);
            amountsPerItem[key] = value;
            return currentValue != value;
        }

        /// <summary>
        /// Check if the amount of the specified item is at the max for that item.
        /// </summary>
        /// <param name="key">Item to check.</param>
        /// <returns>Whether the current amount is at the max.</returns>
        public bool IsAtMax(ItemData key)
        {
            // The key must not be null: the amount lookup tolerates null, but GetMaxAmount is
            // called on the key.
            return GetAmountInternal(key) >= key.GetMaxAmount(this);
        }

        /// <summary>
        /// Check whether the amounts in this inventory are greater or
        /// equal to the ones in other.
        /// </summary>
        public bool Contains(IReadOnlyInventory other)
        {
            foreach (var item in other.Items)
            {
                // Items missing here count as zero, so any positive requested amount fails.
                if (GetAmountInternal(item.Key) < item.Value)
                    return false;
            }
            return true;
        }

        public void Add(Inventory other)
        {
            // Keys are gathered first so each item gets one notice after all amounts are final.
            batchedNotifications.UnionWith(other.amountsPerItem.Keys);
            foreach (var item in other.amountsPerItem)
            {
                // We didn't simply use the indexer, because we're already iterating
                // over the underlying dictionary, so we shouldn't modify it.
                var currentValue = GetAmountInternal(item.Key);
                // A sum that lands on zero removes the item.
                SetAmountInternal(item.Key, currentValue + item.Value);
            }
            SendBatchedNotifications(InventoryChangedType.Add);
        }

        public bool Subtract(Inventory other)
        {
            // All or nothing: no amount changes and no notice fires unless every amount is
            // covered. For example, having 5 and subtracting 5 removes the item.
            if (!Contains(other))
                return false;

            batchedNotifications.UnionWith(other.amountsPerItem.Keys);
            foreach (var item in other.amountsPerItem)
            {
                // We didn't simply use the indexer, because we're already iterating
                // over the underlying dictionary, so we shouldn't modify it.
                var currentValue = GetAmountInternal(item.Key);
                SetAmountInternal(item.Key, currentValue - item.Value);
            }
            SendBatchedNotifications(InventoryChangedType.Subtract);
            return true;
        }

        public void Clear()
        {
            // Keys must be captured before clearing, or there is nothing left to notify. Each
            // notice then reports 0.
            batchedNotifications.UnionWith(amountsPerItem.Keys);
            amountsPerItem.Clear();
            SendBatchedNotifications(InventoryChangedType.Clear);
        }

        public void Assign(Inventory other)
        {
            AssignInternal(other.amountsPerItem);
        }

        private void AssignInternal(Dictionary<ItemData, int> newAmountsPerItem)
        {
            // Check for items that will only remain in one of the dictionaries
            batchedNotifications.UnionWith(newAmountsPerItem.Keys.Where(key => !amountsPerItem.ContainsKey(key)));
            batchedNotifications.UnionWith(amountsPerItem.Keys.Where(key => !newAmountsPerItem.ContainsKey(key)));

            // Check for items that will be in both, but with a different amount
            foreach (var pair in amountsPerItem)
            {
                if (!newAmountsPerItem.TryGetValue(pair.Key, out var newAmount))
                    continue;

                if (newAmount != pair.Value)
                    batchedNotifications.Add(pair.Key);
            }

            // The amounts are copied rather than sharing the source dictionary, so the two
            // inventories stay independent afterwards.
            amountsPerItem.Clear();
            foreach (var pair in newAmountsPerItem)
                amountsPerItem.Add(pair.Key, pair.Value);

            SendBatchedNotifications(InventoryChangedType.Set);
        }

        private void SendBatchedNotifications(InventoryChangedType type)
        {
            // Snapshot and clear before invoking, so a handler that changes this inventory starts
            // a fresh batch instead of altering the set being iterated.
            var modifiedItems = batchedNotifications.ToArray();
            batchedNotifications.Clear();

            foreach (var key in modifiedItems)
                OnChanged(key, type);
        }

        protected virtual void OnChanged(ItemData key, InventoryChangedType type)
        {
            // The amount is read at notice time, so batched notices report final amounts, and 0
            // for removed items.
            Changed?.Invoke(this, key, GetAmountInternal(key), type);
        }

        #region ISaveData

        public void WriteToSave(BinaryWriter writer)
        {
            // The first time we try to write (to save) a loaded inventory (from the item database)
            // we'll already be using the entries as a source, so we need to write those instead.
            if (entries != null && !entriesSerialized)
            {
                var validEntries = entries.Where(entry => entry != null && entry.ItemID.IsValid()).ToList();
                writer.Write(validEntries.Count);
                foreach (var entry in validEntries)
                {

                    // Record layout is 16 ID bytes, then an Int32 amount, matching what
                    // ReadFromDatabase reads.
                    writer.Write(entry.ItemID.ToBytes());
                    writer.Write(entry.Amount);
                }
            }
            else
            {
                writer.Write(amountsPerItem.Count);
                foreach (var item in amountsPerItem)
                {
                    // Last time we wrote the format didn't contain the resource path,
                    // so we need to use a method that doesn't write it, to keep the format compatible.
                    AdvancedPlayerPrefs.WriteSaveData(writer, item.Key);
                    writer.Write(item.Value);
                }
            }
        }

        public void ReadFromSave(BinaryReader reader)
        {
            // Saves go through the same entry list and ID resolution as database data, leaving
            // entries null afterwards.
            ReadFromDatabase(reader);
            OnAfterDatabaseRead(ItemDatabase.Instance);
        }

        public void WriteToDatabase(BinaryWriter writer)
        {
            // Database data and save data use the same format.
            WriteToSave(writer);
        }

        [Serializable]
        public class Entry
        {
            [ItemID(typeof(Item))]
            public UnityGuid ItemID;
            public int Amount;

            public Entry()
            {
            }

            public Entry(KeyValuePair<ItemData, int> kvp)
            {
                ItemID = kvp.Key.ItemID;
                Amount = kvp.Value;
            }
        }

        public void ReadFromDatabase(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            entries = new List<Entry>(count);
            entriesSerialized = false;
            for (int i = 0; i < count; i++)
            {
                var entry = new Entry();
                entry.ItemID = UnityGuid.FromBytes(reader.ReadBytes(16));
                entry.Amount = reader.ReadInt32();
                entries.Add(entry);
            }
        }

        public void OnAfterDatabaseRead(ItemDatabase database)
        {
            // Some deserialization paths might not set entries.
            if (entries == null)
                return;

            // We need to resolve all the amounts per item. When the database was written
            // we merely wrote all the item IDs along with the amounts, but now we need to
            // queue up all the amounts for each item;
            var mergedDictionary = new Dictionary<ItemData, int>();

            foreach (var entry in entries)
            {
                if (entry == null || !entry.ItemID.IsValid())
                    continue;

                var item = database.GetItem(entry.ItemID);
                // An ID unknown to the database keeps its amount under a placeholder instead of
                // being dropped.
                if (item == null)
                    item = new PlaceholderItemData(entry.ItemID);

                // Duplicate IDs are summed: entries A:3 and A:2 become A:5.
                if (mergedDictionary.TryGetValue(item, out var previousAmount))
                    mergedDictionary[item] = previousAmount + entry.Amount;
                else
                    mergedDictionary.Add(item, entry.Amount);
            }

            // This raises Set notices only for items whose amount differs from before.
            AssignInternal(mergedDictionary);

            // The entries can be null, and we let the actual amountsPerItem
            // persist from now on.
            entries = null;
        }

        #endregion ISaveData

        #region Unity Serialization

        /// <summary>
        /// Unity Inspector serialization implementation. Dictionaries don't serialize,
        /// so we have to use a list. The entries are sorted before serializing to
        /// keep diffs stable.
        /// </summary>
        public void OnAfterDeserialize()
        {
            // Leave entries as-is for now, we only want to do something with
            // them when the database is ready, with a call to OnAfterDatabaseRead.
            entriesSerialized = false;
            if (ItemDatabase.Instance != null)
                OnAfterDatabaseRead(ItemDatabase.Instance);
        }

        public void OnBeforeSerialize()
        {
            // The list is rebuilt unless it holds entries still waiting for database resolution,
            // which are not replaced by the unresolved dictionary.
            if (entries == null || entriesSerialized)
            {
                entries = amountsPerItem.Select(kvp => new Entry(kvp)).ToList();
                entriesSerialized = true;
                // Sorting makes the serialized order independent of dictionary order.
                entries.Sort(EntryComparison);
            }
        }

        /// <summary>
        /// Compare two entries by their resource path, as written in the item database.
        /// </summary>
        private static int EntryComparison(Entry left, Entry right)
        {
            // Unknown IDs, and every ID while ItemDatabase.Instance is not loaded, compare as an
            // empty path, so they sort before known items.
            var leftItem = ItemDatabase.Instance?.GetItem(left.ItemID);
            var rightItem = ItemDatabase.Instance?.GetItem(right.ItemID);
            var leftResourcePath = leftItem != null ? leftItem.ResourcePath : string.Empty;
            var rightResourcePath = rightItem != null ? rightItem.ResourcePath : string.Empty;
            return string.Compare(leftResourcePath, rightResourcePath);
        }

        #endregion Unity Serialization
    }
}
