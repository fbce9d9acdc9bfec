using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Items.Pickups;
using BELTENIX.UI;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Pick-ups, consumables, transactions, the shop, quests and NPCs (issue 8), from the start.</summary>
    public class ItemsTests : GameTest
    {
        private static Inventory HeroInventory => Gameplay.Instance.Hero.HeroProfile.Inventory;

        private static int Held(int id) => HeroInventory[Items.Id(id)];

        private static GameObject Find(string name) => Program.Find(name);

        /// <summary>The hero put on the object (in its trigger), a few frames run.</summary>
        private static void Touch(string name)
        {
            Gameplay.Instance.Hero.transform.position = Find(name).transform.position;
            Frames(3);
        }

        private static void Click(string name)
        {
            Find(name).GetComponent<Button>().Press();
            Frames(1);
        }

        /// <summary>Through the room's first door, as a respawn or a teleport takes the hero.</summary>
        private static void GoTo(string room)
        {
            var navigator = Gameplay.Instance.Navigator;
            bool arrived = false;
            System.Action done = () => arrived = true;
            navigator.DoorExitFinished += done;
            navigator.ExitDoor(Gameplay.Instance.Hero, DoorGraph.Instance.Rooms.First(r => r.name == room).Doors[0]);
            RunUntil(() => { var e = LoggedErrors(); System.Console.WriteLine($"DBG frame {Time.frameCount} {navigator.CurrentRoom?.name} {Gameplay.Instance.Hero.transform.position} {BeltenixGame.Instance.UIStack.Peek()} {string.Join(",", e)}"); return arrived; }, 10f, room);
            navigator.DoorExitFinished -= done;
        }

        [Fact]
        public void PickupsFillTheirInventoriesAndAKeptOneStaysTaken()
        {
            var hero = StartGame();
            System.Console.WriteLine($"DBG start {string.Join(",", LoggedErrors())}");
            Touch("Coins");
            Touch("LooseChange");
            Touch("HeartPiece");
            Touch("Keycard");
            Assert.Equal(5, Held(Items.Coins));
            Assert.Equal(1, Held(Items.HeartPiece));
            Assert.Equal(3, Gameplay.Instance.Navigator.RoomInventory[Items.Id(Items.Coins)]);
            Assert.Equal(1, Gameplay.Instance.Navigator.ZoneInventory[Items.Id(Items.Keycard)]);
            Click("NewItemPanel");

            Application.logMessageReceived += (m, st, t) => { if (m.StartsWith("Door")) System.Console.WriteLine("DBG " + System.Environment.StackTrace); };
            GoTo("Alley");
            System.Console.WriteLine($"DBG alley {hero.transform.position} {string.Join(",", LoggedErrors())}");
            GoTo("Plaza");
            System.Console.WriteLine($"DBG plaza {hero.transform.position} {string.Join(",", LoggedErrors())}");
            Assert.NotNull(GameObject.Find("Coins"));
            Assert.Null(GameObject.Find("HeartPiece"));

            // A bouncing drop cannot be taken before it lands.
            var drop = Object.Instantiate(Resources.Load<Bouncer>("Prefabs/Pickups/CoinDrop"), hero.transform.position, Quaternion.identity);
            Frames(10);
            Assert.Equal(5, Held(Items.Coins));
            RunUntil(() => !drop.enabled, 3f, "landed");
            var ch = drop.transform.Find("Pickup");
            System.Console.WriteLine($"DBG {ch.gameObject.activeInHierarchy} {ch.position} {Find("Pickup").transform.position} hero {hero.transform.position} paused {PauseStack.Instance.ActiveFlags}");
            Touch("Pickup");
            System.Console.WriteLine($"DBG hero {hero.transform.position} {string.Join(",", LoggedErrors())}");
            Assert.Equal(6, Held(Items.Coins));
            Assert.Empty(LoggedErrors());
        }
    }
}
