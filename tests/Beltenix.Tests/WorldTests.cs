using System.Collections.Generic;
using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Items;
using BELTENIX.Saves;
using BELTENIX.UI.Hud;
using UnityEngine;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Gameplay, rooms and doors, battles, game modes, camera and world state (issue 7).</summary>
    public class WorldTests : GameTest
    {
        private static Gameplay Game => Gameplay.Instance;
        private static string Room => Game.Navigator.CurrentRoom != null ? Game.Navigator.CurrentRoom.name : null;
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        private static Door DoorOf(DoorNode node) => Object.FindObjectsOfType<Door>().Single(d => d.Node == node);

        private static RoomNode RoomNode(string name) => DoorGraph.Instance.Rooms.Single(r => r.name == name);

        /// <summary>
        /// Into the game (GameTest.StartGame), then on until the hero has walked in through the start door: StartGame
        /// already returns while the loading screen still hides, before the hero is placed.
        /// </summary>
        private static Hero Enter()
        {
            var hero = StartGame();
            var start = DoorGraph.Instance.StartNode;
            RunUntil(() => Game.Navigator.CurrentRoom == start.Room && hero.TransitionState == Hero.TransitionType.None
                && Vector2.Distance(hero.transform.position, DoorOf(start).InsideLocation) < 0.5f, 3f, "hero in through the start door");
            return hero;
        }

        /// <summary>
        /// Puts the hero a step from the room's east (or west) door and holds the stick towards it until the hero
        /// stands idle in the room it leads to; returns the UI screens seen meanwhile.
        /// </summary>
        private static HashSet<string> WalkThrough(Hero hero, bool east = true, float maxSeconds = 6f)
        {
            string from = Room;
            float side = east ? 1f : -1f;
            hero.transform.position = new Vector3(side * (Host.Scenes.DoorX - 1.5f), 0f, hero.transform.position.z);
            var seen = new HashSet<string>();
            Input.SetAxis("Horizontal", side);
            RunUntil(() =>
            {
                seen.Add(Top ?? "-");
                if (Room != from) Input.SetAxis("Horizontal", 0f);
                return Room != from && hero.TransitionState == Hero.TransitionType.None;
            }, maxSeconds, "through the door of " + from);
            Input.SetAxis("Horizontal", 0f);
            return seen;
        }

        /// <summary>The battle of the Alley counts as won for the zone, so its doors stay open.</summary>
        private static void AlleyBattleWon() => Game.Navigator.ZoneInventory[ItemDatabase.Instance.GetItem(Host.Scenes.AlleyBattleID)] = 1;

        private static void KillSpawned(Battle battle, Hero hero)
        {
            foreach (var c in battle.Combatants.Where(c => c.RuntimeObject != null && c.RuntimeObject.activeInHierarchy))
                c.RuntimeObject.GetComponent<Enemy>().Kill(hero.gameObject, DamageType.None, ImpactSound.None);
        }

        [Fact]
        public void ChosenSlotStartsAtTheStartDoorWithTheHud()
        {
            var hero = Enter();
            Assert.True(hero.gameObject.activeInHierarchy && Game.Hud.gameObject.activeInHierarchy);
            Assert.Null(Top);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void DoorsLeadToTheirTargetsWithLoadingAndBanksBetweenZonesAndSave()
        {
            var hero = Enter();
            AlleyBattleWon();
            var seen = WalkThrough(hero);
            Assert.Equal("Alley", Room);
            Assert.InRange(Vector2.Distance(hero.transform.position, DoorOf(RoomNode("Alley").Doors[0]).InsideLocation), 0f, 0.5f);
            Assert.DoesNotContain("LoadingScreen", seen);
            Assert.Contains("Downtown", AkSoundEngine.LoadedBanks);

            seen = WalkThrough(hero);
            Assert.Equal("Docks", Room);
            Assert.Contains("LoadingScreen", seen);
            Assert.Contains("Harbor", AkSoundEngine.LoadedBanks);
            Assert.DoesNotContain("Downtown", AkSoundEngine.LoadedBanks);

            var saved = new SaveProfile();
            Assert.True(AdvancedPlayerPrefs.GetSaveData("SaveProfile0", saved));
            Assert.Equal(1, saved.HeroProfile.Inventory[RoomNode("Docks").DiscoveredItemID]);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void AlleyBattleLocksSpawnsWithinItsGroupAndEndsWithTheGoArrow()
        {
            var hero = Enter();
            WalkThrough(hero);
            var battle = Object.FindObjectOfType<Battle>();
            var barriers = battle.GetComponentsInChildren<EdgeCollider2D>();
            Assert.All(barriers, b => Assert.False(b.enabled));

            hero.transform.position = new Vector3(-2f, 0f, hero.transform.position.z);
            Input.SetAxis("Horizontal", 1f);
            RunUntil(() => battle.State == DefeatableState.Activated, 2f, "battle started by its trigger");
            Input.SetAxis("Horizontal", 0f);
            Assert.All(barriers, b => Assert.True(b.enabled));
            Seconds(1.5f);
            Assert.Single(battle.Combatants.Where(c => c.State == DefeatableState.Activated));

            // The doors are locked while it runs.
            hero.transform.position = DoorOf(RoomNode("Alley").Doors[1]).transform.position;
            Frames(5);
            Assert.Equal(DefeatableState.Activated, battle.State);
            Assert.Equal("Alley", Room);

            KillSpawned(battle, hero);
            RunUntil(() => battle.Combatants.Count(c => c.State == DefeatableState.Activated) == 1
                && battle.Combatants[0].State == DefeatableState.Defeated, 5f, "second enemy");
            KillSpawned(battle, hero);
            RunUntil(() => battle.State == DefeatableState.Defeated, 5f, "battle won");
            Assert.NotEmpty(Object.FindObjectsOfType<GoArrow>());
            Assert.Equal(1, Game.Navigator.ZoneInventory[ItemDatabase.Instance.GetItem(Host.Scenes.AlleyBattleID)]);
            Assert.Empty(LoggedErrors());
        }
    }
}
