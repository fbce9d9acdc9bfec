/*
 * Item whose maximum carried amount equals the count of another item, named by ContainerID. Its
 * database form extends the base format with an optional 16-byte id.
 */
using System;
using System.IO;
using UnityEngine;
namespace BELTENIX.Items
{
    public class ContainerItem : Item<ContainerItemData>
    {
    }

    [Serializable]
    public class ContainerItemData : ItemData
    {
        [ItemID(typeof(Item))]
        public UnityGuid ContainerID;

        /// <summary>
        /// For example, holding 5 of the container item caps this item at 5.
        /// </summary>
        public override int GetMaxAmount(IReadOnlyInventory inventory)
        {
            return inventory[ItemDatabase.Instance.GetItem(ContainerID)];
        }

        public override void ReadFromDatabase(BinaryReader reader)
        {
            base.ReadFromDatabase(reader);

            // Reads a presence flag, then 16 bytes only if the flag is set, otherwise the default
            // id. This order must mirror WriteToDatabase.
            ContainerID = reader.ReadBoolean() ? UnityGuid.FromBytes(reader.ReadBytes(16)) : default(UnityGuid);
        }

        public override void WriteToDatabase(BinaryWriter writer)
        {
            base.WriteToDatabase(writer);

            if (ContainerID.IsValid())
            {
                writer.Write(true);
                writer.Write(ContainerID.ToBytes());
            }
            else
            {
                writer.Write(false);
            }
        }
    }
}
