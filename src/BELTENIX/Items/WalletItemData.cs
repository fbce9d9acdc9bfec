/*
 * Item data whose maximum amount depends on which wallet levels the inventory qualifies for. Each
 * level pairs a required inventory with a cap, and the item's maximum is the largest cap among the
 * levels whose requirements the inventory contains. The levels are written to the database after
 * the base fields, and after a database read each level's required inventory gets its own
 * post-read pass with the database.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace BELTENIX.Items
{
    [Serializable]
    public class WalletItemData : ItemData
    {
        [Serializable]
        public class WalletLevel
        {
            public Inventory RequiredInventory = new Inventory();
            public int MaxAmount = 1;
        }

        public List<WalletLevel> WalletLevels = new List<WalletLevel>();


        #region Methods

        public override void Reset()
        {
            base.Reset();
            WalletLevels.Clear();

            // After a reset, exactly one default level with a cap of 1 remains.
            WalletLevels.Add(new WalletLevel());
        }

        public override int GetMaxAmount(IReadOnlyInventory inventory)
        {
            // Starting at 0 means an empty level list, or an inventory that meets no level, allows
            // none of the item. Example: levels capped at 10 and 50 with both requirements met
            // give 50.
            int maxAmount = 0;
            foreach(WalletLevel walletLevel in WalletLevels)
            {
                if(inventory.Contains(walletLevel.RequiredInventory))
                {
                    maxAmount = Math.Max(maxAmount, walletLevel.MaxAmount);
                }
            }

            return maxAmount;
        }

        public override void ReadFromDatabase(BinaryReader reader)
        {
            base.ReadFromDatabase(reader);
            WalletLevels.Clear();

            // The layout must match WriteToDatabase: a level count, then for each level its
            // required inventory followed by its cap.
            int walletLevelCount = reader.ReadInt32();
            for (int i = 0; i < walletLevelCount; ++i)
            {
                WalletLevel walletLevel = new WalletLevel();
                walletLevel.RequiredInventory = new Inventory();
                walletLevel.RequiredInventory.ReadFromDatabase(reader);
                walletLevel.MaxAmount = reader.ReadInt32();

                WalletLevels.Add(walletLevel);
            }
        }

        public override void OnAfterDatabaseRead(ItemDatabase itemDatabase)
        {
            base.OnAfterDatabaseRead(itemDatabase);

            foreach(WalletLevel walletLevel in WalletLevels)
            {
                walletLevel.RequiredInventory.OnAfterDatabaseRead(itemDatabase);
            }
        }

        public override void WriteToDatabase(BinaryWriter writer)
        {
            base.WriteToDatabase(writer);

            writer.Write(WalletLevels.Count);
            foreach(WalletLevel walletLevel in WalletLevels)
            {
                walletLevel.RequiredInventory.WriteToDatabase(writer);
                writer.Write(walletLevel.MaxAmount);
            }
        }

        #endregion
    }
}
