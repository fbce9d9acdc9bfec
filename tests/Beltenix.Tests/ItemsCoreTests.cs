/*
 * Tests the item layer on its own, without starting a game: inventories and their change notices,
 * the item database, binary save round-trips, drop counters and the CytaDex polygon mesh. Each
 * test reads the database from its constructor, so item lookups through Item work from the first
 * line. Save tests write every object in order, then a sentinel. They read back in the same order
 * and check the sentinel, so a reader that consumes more or fewer bytes than its writer produced
 * fails the round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using BELTENIX.Saves;
using CytaDex;
using UnityEngine;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Inventories, the item database, save data, drops and CytaDex.</summary>
    public class ItemsCoreTests : GameTest
    {
        /// <summary>Item n of the shipped database (ids 0000000n-0000-...).</summary>
        public static UnityGuid Id(int n) => UnityGuid.FromGuid(new Guid(n, 0, 0, new byte[8]));

        /// <summary>
        /// Looks the item up in the database that the constructor has just read, so it depends on
        /// ItemDatabase.Instance not being null.
        /// </summary>
        private static ItemData Item(int n) => ItemDatabase.Instance.GetItem(Id(n));

        private const int Coins = 1, HeroHeartContainer = 4, HeartPiece = 6;

        public ItemsCoreTests()
        {
            // xUnit builds a new instance of the class for every test, so each test starts from a
            // freshly read database, even after a test that left it null.
            ItemDatabase.ReadDatabase();
        }

        [Fact]
        public void InventoryChangesRaiseTheirNotices()
        {
            ItemData coins = Item(Coins), piece = Item(HeartPiece);
            var inventory = new Inventory();
            var notices = new List<string>();
            // The notice records the item's last path segment, the inventory's new total for that
            // item and the change type. For example, adding 3 coins to 5 is logged as "Coins 8
            // Add", not as the amount added.
            inventory.Changed += (inv, item, amount, type) => notices.Add(item.ResourcePath.Split('/').Last() + " " + amount + " " + type);

            inventory[coins] = 5;
            var gain = new Inventory();
            gain[coins] = 3;
            gain[piece] = 2;
            inventory.Add(gain);
            Assert.True(inventory.Contains(gain));

            var tooMuch = new Inventory();
            tooMuch[piece] = 3;
            // Three pieces are asked for while two are held, so Subtract refuses the whole
            // request. It changes nothing and raises no notice, which is why the expected list has
            // no entry for this call.
            Assert.False(inventory.Subtract(tooMuch));
            Assert.Equal(2, inventory[piece]);

            Assert.True(inventory.Subtract(gain));
            // After the matching subtract, the pieces are at 0 and no longer counted, so only
            // coins remain. That is also why Clear logs a single "Coins 0 Clear" notice.
            Assert.Equal(1, inventory.ItemCount);
            inventory.Clear();

            Assert.Equal(new[] { "Coins 5 Set", "Coins 8 Add", "HeartContainerPiece 2 Add", "Coins 5 Subtract", "HeartContainerPiece 0 Subtract", "Coins 0 Clear" }, notices);
        }

        [Fact]
        public void MergerSumsSourcesAndLimitedInventoryClamps()
        {
            ItemData piece = Item(HeartPiece);
            var a = new Inventory();
            var b = new LimitedInventory();
            var merged = new InventoryMerger(true);
            merged.AddInventory(a);
            merged.AddInventory(b);
            // Starts at -1 so that a missing notice cannot pass as a real amount.
            int notified = -1;
            merged.Changed += (inv, item, amount, type) => notified = amount;

            a[piece] = 3;
            // The limited inventory clamps the 6 down to 4. The merged view then reports 4, not 3
            // + 4, and its Changed handler receives that 4.
            b[piece] = 6;

            Assert.Equal(4, b[piece]);
            Assert.Equal(4, merged[piece]);
            Assert.Equal(4, notified);
            // A negative amount is clamped to 0. The merged view then shows 3, the amount held in
            // a, and it can be looked up by UnityGuid as well as by ItemData.
            b[piece] = -2;
            Assert.Equal(0, b[piece]);
            Assert.Equal(3, merged[Id(HeartPiece)]);
        }

        [Fact]
        public void DatabaseLooksUpByIdAndType()
        {
            Assert.IsType<WalletItemData>(ItemDatabase.Instance.GetItem(Id(Coins)));
            // A typed lookup whose item is of another type returns null rather than throwing.
            Assert.Null(ItemDatabase.Instance.GetItem<HeroMoveItemData>(Id(Coins)));
            Assert.Equal(12, ItemDatabase.Instance.GetItemsOfType<HeroMoveItemData>().Count());
            // Item 5 is a container whose ContainerID points at item 4, the hero heart container.
            Assert.Equal(Id(HeroHeartContainer), ItemDatabase.Instance.GetItem<ContainerItemData>(Id(5)).ContainerID);
        }

        [Fact]
        public void FailedReadLeavesNoDatabase()
        {
            // Points the database read at a folder that does not exist. A failed read must leave
            // Instance null rather than keep the database from the constructor.
            Application.streamingAssetsPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-folder");
            ItemDatabase.ReadDatabase();
            Assert.Null(ItemDatabase.Instance);
        }

        private static byte[] Write(params ISaveData[] data)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                foreach (var d in data) d.WriteToSave(writer);
                // Sentinel written after all the data. Read checks it to prove the readers stopped
                // exactly where the writers did.
                writer.Write(12345);
            }
            // MemoryStream.ToArray still returns the written bytes after the writer has disposed
            // the stream.
            return stream.ToArray();
        }

        private static void Read(byte[] bytes, params ISaveData[] data)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                foreach (var d in data) d.ReadFromSave(reader);
                Assert.Equal(12345, reader.ReadInt32());
            }
        }

        [Fact]
        public void SaveDataReadsBackEqual()
        {
            var inventory = new Inventory();
            inventory[Item(Coins)] = 42;
            var statistics = new Statistics();
            statistics[Statistic.HeroDeaths] = 3;
            statistics[Statistic.TimesWatchedVideos] = 1;
            var table = ScriptableObject.CreateInstance<DropTable>();
            table.Rows.Add(new DropTableRow { MinCounter = 5, MaxCounter = 9 });
            // The table is registered before either DropManager exists. The same row object,
            // table.Rows[0], is then used to look up the counter on the writing side and on the
            // reading side.
            Resources.Register(DropTable.DROP_TABLE_RESOURCE_PATH, table);
            var drops = new DropManager();
            // 7 lies within the row's 5 to 9 counter range.
            drops.GetCounter(table.Rows[0]).Counter = 7;

            var inventoryBack = new Inventory();
            var statisticsBack = new Statistics();
            var dropsBack = new DropManager();
            Read(Write(inventory, statistics, drops), inventoryBack, statisticsBack, dropsBack);

            Assert.Equal(42, inventoryBack[Item(Coins)]);
            Assert.Equal(3, statisticsBack[Statistic.HeroDeaths]);
            Assert.Equal(1, statisticsBack[Statistic.TimesWatchedVideos]);
            Assert.Equal(7, dropsBack.GetCounter(table.Rows[0]).Counter);
        }

        [Fact]
        public void InvalidEntryIsLeftOutOfTheSave()
        {
            // A database record list holding an entry with no valid ID, not yet resolved.
            var records = new MemoryStream();
            using (var writer = new BinaryWriter(records))
            {
                // Record count, then each record as 16 id bytes followed by an int amount: coins
                // with 7, then the unresolvable id with 3.
                writer.Write(2);
                writer.Write(Id(Coins).ToBytes());
                writer.Write(7);
                writer.Write(new byte[16]);
                writer.Write(3);
            }
            var inventory = new Inventory();
            inventory.ReadFromDatabase(new BinaryReader(new MemoryStream(records.ToArray())));

            var back = new Inventory();
            Read(Write(inventory), back);

            Assert.Equal(7, back[Item(Coins)]);
            // Only the coin record survives the save; the entry whose id is not valid is not
            // written back.
            Assert.Equal(1, back.ItemCount);
        }

        [Fact]
        public void SerializedInventorySavesCurrentAmountsAndSortsWithoutDatabase()
        {
            var inventory = new Inventory();
            inventory[Item(Coins)] = 5;
            inventory[Item(HeartPiece)] = 2;
            // The snapshot taken here still shows 5 coins. The save below reads back 9, so
            // WriteToSave writes the live amounts, not what OnBeforeSerialize captured.
            inventory.OnBeforeSerialize();
            inventory[Item(Coins)] = 9;

            var back = new Inventory();
            Read(Write(inventory), back);
            Assert.Equal(9, back[Item(Coins)]);

            var path = Application.streamingAssetsPath;
            Application.streamingAssetsPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "no-such-folder");
            // Makes the database read fail, so Instance is null for the second OnBeforeSerialize.
            // The path is restored first so the missing folder does not stay in place. The test
            // passes as long as that call does not throw.
            ItemDatabase.ReadDatabase();
            Application.streamingAssetsPath = path;
            inventory.OnBeforeSerialize();
        }

        /// <summary>
        /// Builds a unit-high square from x0 to x1, with points in counter-clockwise order. The
        /// asserts below treat index 1 as the right edge at x1 and index 3 as the left edge at x0.
        /// </summary>
        private static Poly Square(float x0, float x1)
        {
            var poly = new Poly();
            poly.AddPoint(new Vector2(x0, 0f));
            poly.AddPoint(new Vector2(x1, 0f));
            poly.AddPoint(new Vector2(x1, 1f));
            poly.AddPoint(new Vector2(x0, 1f));
            return poly;
        }

        [Fact]
        public void PathCrossesTheMeshThroughSharedEdges()
        {
            Poly a = Square(0f, 1f), b = Square(1f, 2f), c = Square(2f, 3f);
            // Each shared border is attached in both directions: a's right edge to b's left edge,
            // and b's right edge to c's left edge.
            a[1].AttachTo(b[3]);
            b[3].AttachTo(a[1]);
            b[1].AttachTo(c[3]);
            c[3].AttachTo(b[1]);

            CytaDex.Path path = CytaDex.Path.Generate(a, new Vector2(0.5f, 0.5f), c, new Vector2(2.5f, 0.5f), 0.1f);

            Assert.NotNull(path);
            var crossed = new List<Edge>();
            // Pop hands back the crossed edges in order and returns null when the path is used up.
            for (Edge e = path.Pop(); e != null; e = path.Pop()) crossed.Add(e);
            Assert.Equal(new[] { a[1], b[1] }, crossed);
            // The crossing points lie on the shared borders at x = 1 and x = 2, with y inside the
            // unit height.
            Assert.Equal(new[] { 1f, 2f }, crossed.Select(e => e.projection.x));
            Assert.All(crossed, e => Assert.InRange(e.projection.y, 0f, 1f));
        }

        [Fact]
        public void ClampBringsAPointOutsideASharpCornerOntoTheBorder()
        {
            var triangle = new Poly();
            triangle.AddPoint(new Vector2(0f, 0f));
            triangle.AddPoint(new Vector2(4f, 0f));
            triangle.AddPoint(new Vector2(0f, 4f));

            // The point (5, 0.5) lies beyond the acute corner at (4, 0). Its projection onto the
            // bottom edge lands at (5, 0), past the corner. Its projection onto the slanted edge x
            // + y = 4 also falls past that end. Both clamp to the corner, so the result is exactly
            // (4, 0).
            Vector2 clamped = triangle.Clamp(new Vector2(5f, 0.5f));

            Assert.True(triangle.Contains(clamped));
            Assert.Equal(new Vector2(4f, 0f), clamped);
        }
    }
}
