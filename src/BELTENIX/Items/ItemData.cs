/*
 * Abstract base for item definitions that are identified only by a GUID. Equality and hashing use
 * that ID alone, so dictionaries keyed by ItemData treat any instance carrying the same ID as the
 * same item. Saves store just the 16-byte ID. The database format stores the ID followed by the
 * resource path.
 */
using System;
using System.IO;
using BELTENIX.Saves;
using UnityEngine;
using Object = UnityEngine.Object;

namespace BELTENIX.Items
{
    [Serializable]
    public abstract class ItemData : ISaveData, IEquatable<ItemData>
    {
        [SerializeField]
        private UnityGuid itemID = UnityGuid.FromGuid(Guid.NewGuid());

        public UnityGuid ItemID { get => itemID; set => itemID = value; }

        public string ResourcePath { get; set; } // This is set by the ItemDatabase.

        public GameObject GameObject
        {
            get
            {
                // Loads from Resources on every access; nothing is cached here.
                return Resources.Load<GameObject>(ResourcePath);
            }
        }

        /// <summary>
        /// Get the maximum amount this item can have, given its behavior
        /// in the current inventory.
        /// </summary>
        /// <param name="inventory">Inventory in which the item is being stored.</param>
        public abstract int GetMaxAmount(IReadOnlyInventory inventory);

        /// <summary>
        /// Reset all the item data to the initial defaults by reassigning its ID.
        /// </summary>
        public virtual void Reset()
        {
            itemID = UnityGuid.FromGuid(Guid.NewGuid());
        }

        #region ISaveData

        public void WriteToSave(BinaryWriter writer)
        {
            // Only the 16 raw ID bytes are written, so save data does not depend on the resource
            // path.
            writer.Write(itemID.ToBytes());
        }

        public void ReadFromSave(BinaryReader reader)
        {
            // Items are never rebuilt from saves; inventories read the ID themselves and resolve
            // it through ItemDatabase.
            throw new InvalidOperationException();
        }

        public virtual void WriteToDatabase(BinaryWriter writer)
        {
            // ReadFromDatabase reads in the same order, ID bytes then path string, so overrides
            // must keep both methods symmetric.
            writer.Write(itemID.ToBytes());
            writer.Write(ResourcePath);
        }

        public virtual void ReadFromDatabase(BinaryReader reader)
        {
            itemID = UnityGuid.FromBytes(reader.ReadBytes(16));
            ResourcePath = reader.ReadString();
        }

        public virtual void OnAfterDatabaseRead(ItemDatabase itemDatabase)
        {
        }

        #endregion ISaveData

        #region IEquatable<Item>

        public override bool Equals(object obj)
        {
            var other = obj as ItemData;
            if (obj == null)
                return false;
            return Equals(other);
        }

        public bool Equals(ItemData other)
        {
            if (ReferenceEquals(other, null))
                return false;

            // Since only the ID is compared, an instance of any subclass matches a stored item
            // with the same ID.
            return itemID == other.itemID;
        }

        public override int GetHashCode()
        {
            return itemID.GetHashCode();
        }

        public static bool operator ==(ItemData left, ItemData right)
        {
            if (ReferenceEquals(left, right))
                return true;

            // Here right is not null, because both being null returned true above; a null right is
            // handled inside Equals.
            if (ReferenceEquals(left, null))
                return false;

            return left.Equals(right);
        }

        public static bool operator !=(ItemData left, ItemData right)
        {
            return !(left == right);
        }

        #endregion IEquatable<Item>
    }
}
