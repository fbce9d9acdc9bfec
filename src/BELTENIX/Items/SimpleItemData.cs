/*
 * Item data with a fixed maximum amount and a save weight, both stored in the database after the
 * base fields.
 */
using System;
using System.IO;

namespace BELTENIX.Items
{
    [Serializable]
    public class SimpleItemData : ItemData
    {

        public int SavePercentWeight;
        /// <summary>
        /// The default of 1 means a new item can be held only once unless it is configured
        /// otherwise.
        /// </summary>
        public int MaxAmount = 1;


        #region Methods

        public override int GetMaxAmount(IReadOnlyInventory inventory)
        {
            return MaxAmount;
        }

        public override void ReadFromDatabase(BinaryReader reader)
        {
            base.ReadFromDatabase(reader);

            // The read order must match WriteToDatabase: MaxAmount first, then SavePercentWeight.
            MaxAmount = reader.ReadInt32();
            SavePercentWeight = reader.ReadInt32();
        }

        public override void WriteToDatabase(BinaryWriter writer)
        {
            base.WriteToDatabase(writer);

            writer.Write(MaxAmount);
            writer.Write(SavePercentWeight);
        }

        #endregion
    }
}
