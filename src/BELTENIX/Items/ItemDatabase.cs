using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Defines a global database of available items to be used in the game.
    /// Inventories only serialize the id of each item, which can be resolved
    /// later against the global <see cref="ItemDatabase"/> read when the game boots.
    /// </summary>
    public class ItemDatabase
    {
        private Dictionary<Guid, ItemData> database = new Dictionary<Guid, ItemData>();

        private static ItemDatabase _instance;

        #region Item Data Factory

        /// <summary>
        /// When reading the serialized binary database, items will only be specified by their
        /// (zero indexed) internal types. So we'll be using this table to generate the appropriate
        /// objects from there.
        /// </summary>
        private static readonly Func<ItemData>[] constructors = new Func<ItemData>[]
        {
            () => new SimpleItemData(),
            () => new WalletItemData(),
            () => new ContainerItemData(),
            () => new QuestItemData(),
            () => new HeroMoveItemData(),
            () => new HeroDamageBoostItemData(),
            () => new NewItemData(),
        };

        /// <summary>
        /// When writing the serialized binary database, items will be queried for their types,
        /// and these types will be mapped to the appropriate (zero indexed) underlying types.
        /// </summary>
        private static readonly Dictionary<Type, int> constructorMapping = new Dictionary<Type, int>
        {
            { typeof(SimpleItemData), 0 },
            { typeof(WalletItemData), 1 },
            { typeof(ContainerItemData), 2 },
            { typeof(QuestItemData), 3 },
            { typeof(HeroMoveItemData), 4 },
            { typeof(HeroDamageBoostItemData), 5 },
            { typeof(NewItemData), 6 },
        };

        #endregion Item Data Factory

        private static string DatabaseFile => GameUtil.StreamingAssetPath("itemdb");

        /// <summary>
        /// Null until a read succeeds; a failed read sets it back to null.
        /// </summary>
        public static ItemDatabase Instance => _instance;

        public static void ReadDatabase()
        {
            _instance = ReadDatabase(DatabaseFile);
        }

        public static ItemDatabase ReadDatabase(string file)
        {
            var db = new ItemDatabase();
            if (db.Read(file))
                return db;
            return null;
        }

        private bool Read(string file)
        {
            database.Clear();

            using (var www = new WWW(GameUtil.PathToUrl(file)))
            {
                // The file is fetched as a URL request, so this thread polls every 5 ms until the
                // request finishes.
                while (!www.isDone)
                    System.Threading.Thread.Sleep(5);

                // On failure the database is left empty and the caller gets null.
                if (!string.IsNullOrEmpty(www.error))
                    return false;

                using (var stream = new MemoryStream(www.bytes))
                {
                    ReadFromStream(stream);
                }
            }

            // These hooks run only after every item is loaded, so an item may look up any other
            // item.
            foreach (var item in database.Values)
                item.OnAfterDatabaseRead(this);

            return true;
        }

        private void ReadFromStream(Stream stream)
        {
            using (var reader = new BinaryReader(stream))
            {
                // Layout is an Int32 count, then per item an Int32 type index followed by that
                // item's own data.
                int count = reader.ReadInt32();

                for (int i = 0; i < count; i++)
                {
                    // The index selects from constructors, whose positions must match
                    // constructorMapping and stay fixed, since written files store the index. An
                    // index out of range throws.
                    var constructor = constructors[reader.ReadInt32()];
                    var data = constructor();
                    data.ReadFromDatabase(reader);
                    // A duplicate ID throws here and aborts the whole read.
                    database.Add(data.ItemID.ToGuid(), data);
                }
            }
        }

        public ItemData GetItem(Guid guid)
        {
            database.TryGetValue(guid, out var itemData);
            return itemData;
        }

        public ItemData GetItem(UnityGuid guid)
        {
            // Invalid IDs return null without a lookup.
            if (guid.IsValid())
                return GetItem(guid.ToGuid());
            return null;
        }

        public T GetItem<T>(UnityGuid guid) where T : ItemData
        {
            // Null covers both a missing item and an item of another type.
            return GetItem(guid) as T;
        }

        public T GetItem<T>(Guid guid) where T : ItemData
        {
            return GetItem(guid) as T;
        }

        public IEnumerable<T> GetItemsOfType<T>() where T : ItemData
        {
            return database.Values.OfType<T>();
        }
    }
}
