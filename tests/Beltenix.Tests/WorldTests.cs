/*
 * Drives a running game through its public components to check travel between rooms by door, sound
 * banks and loading screens between zones, battles, totems, game modes, the camera, persistence
 * and the menus. The helpers at the top move the hero either by holding the Horizontal axis or by
 * calling the navigator, then poll game state with RunUntil until a condition holds or the time
 * limit runs out. The tests chain these helpers after StartGame. They share the Gameplay
 * singleton, the UI stack and the navigator's ZoneInventory, and each walk sets the axis back to
 * zero so that a later step does not inherit a held stick.
 */
using System.Collections.Generic;
using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Items;
using BELTENIX.Saves;
using BELTENIX.UI.Hud;
using BELTENIX.World;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Gameplay, rooms and doors, battles, game modes, camera and world state.</summary>
    public class WorldTests : GameTest
    {
        /// <summary>
        /// Read from the singleton on every use, so it follows the Gameplay instance that exists at
        /// that moment, including one created after a restart.
        /// </summary>
        private static Gameplay Game => Gameplay.Instance;
        /// <summary>
        /// Null while no room is current, so WalkThrough also treats a moment with no room as being
        /// away from the room it started in.
        /// </summary>
        private static string Room => Game.Navigator.CurrentRoom != null ? Game.Navigator.CurrentRoom.name : null;
        /// <summary>
        /// A null top means no screen is on the UI stack, which the tests expect during normal
        /// play.
        /// </summary>
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        /// <summary>
        /// Single throws unless exactly one loaded Door carries the node, so every lookup also
        /// checks that the node has exactly one door.
        /// </summary>
        private static Door DoorOf(DoorNode node) => Object.FindObjectsOfType<Door>().Single(d => d.Node == node);

        /// <summary>
        /// As with DoorOf, Single fails the test if no room or several rooms have this name.
        /// </summary>
        private static RoomNode RoomNode(string name) => DoorGraph.Instance.Rooms.Single(r => r.name == name);

        /// <summary>
        /// Puts the hero a step from the room's east (or west) door and holds the stick towards it until the hero
        /// stands idle in the room it leads to; returns the UI screens seen meanwhile.
        /// </summary>
        private static HashSet<string> WalkThrough(Hero hero, bool east = true, float maxSeconds = 6f)
        {
            string from = Room;
            float side = east ? 1f : -1f;
            // The hero is placed 1.5 units inside the door's x on the chosen side, keeping his z.
            // If DoorX were 8, he would stand at x 6.5 going east or at x -6.5 going west.
            hero.transform.position = new Vector3(side * (Host.Scenes.DoorX - 1.5f), 0f, hero.transform.position.z);
            var seen = new HashSet<string>();
            Input.SetAxis("Horizontal", side);
            RunUntil(() =>
            {
                // A null top is recorded as "-", so the set shows that there were frames with no
                // screen up.
                seen.Add(Top ?? "-");
                // The stick is released as soon as the room changes, so the held input does not
                // carry the hero further once he is in the new room.
                if (Room != from) Input.SetAxis("Horizontal", 0f);
                // The walk counts as done only when the room has changed and the hero is back in
                // no transition, which means his walk out of the new door has finished.
                return Room != from && hero.TransitionState == Hero.TransitionType.None;
            }, maxSeconds, "through the door of " + from);
            Input.SetAxis("Horizontal", 0f);
            return seen;
        }

        /// <summary>Presses the named button once it is up and interactable (as the host's click does).</summary>
        private static void Click(string name, string label = null)
        {
            Button button = null;
            // The lambda assigns button as it polls, so the match is available after the wait.
            // Without a label the button is matched by name; with one it is matched by its child
            // Text, which lets a test pick a button by its caption, such as a room name.
            // LastOrDefault takes the last match that can be clicked.
            RunUntil(() => (button = Object.FindObjectsOfType<Button>().LastOrDefault(b => b.IsInteractable()
                && (label == null ? b.name == name : b.GetComponentInChildren<Text>().text == label))) != null, 3f, "button " + (label ?? name));
            button.Press();
            // One frame lets the click's handlers run before the caller's next step.
            Frames(1);
        }

        /// <summary>Takes the hero out of a door (as room select and respawns do) and on until he has walked in.</summary>
        private static void ExitAt(Hero hero, DoorNode node)
        {
            Game.Navigator.ExitDoor(hero, node);
            WaitForDoorExit(hero, node);
        }

        private static void WaitForDoorExit(Hero hero, DoorNode node, float maxSeconds = 4f)
        {
            // The handler only sets a flag, and the wait also requires that the hero has left his
            // transition state, because the event alone does not show he is standing free.
            bool finished = false;
            System.Action onFinished = () => finished = true;
            Game.Navigator.DoorExitFinished += onFinished;
            RunUntil(() => finished && hero.TransitionState == Hero.TransitionType.None, maxSeconds, "hero out of " + node.name);
            // Removing the handler stops later door exits from writing to this wait's flag.
            Game.Navigator.DoorExitFinished -= onFinished;
            Assert.Equal(node.Room, Game.Navigator.CurrentRoom);
            // "Walked in" means ending in the door's room within half a unit of its
            // InsideLocation.
            Assert.InRange(Vector2.Distance(hero.transform.position, DoorOf(node).InsideLocation), 0f, 0.5f);
        }

        /// <summary>
        /// The count of this item in ZoneInventory records whether the Alley battle has been won in
        /// the current zone: 1 once won, 0 again after crossing into another zone.
        /// </summary>
        private static ItemData AlleyBattleItem => ItemDatabase.Instance.GetItem(Host.Scenes.AlleyBattleID);

        /// <summary>Walks the hero into the Alley battle's trigger.</summary>
        private static void StartAlleyBattle(Hero hero, Battle battle)
        {
            // From x -2 the hero walks east into the trigger; the stick is released only once the
            // battle is active.
            hero.transform.position = new Vector3(-2f, 0f, hero.transform.position.z);
            Input.SetAxis("Horizontal", 1f);
            RunUntil(() => battle.State == DefeatableState.Activated, 2f, "battle started by its trigger");
            Input.SetAxis("Horizontal", 0f);
        }

        /// <summary>Waits for the battle's i-th enemy to come out and kills it.</summary>
        private static void Kill(Battle battle, int i, Hero hero)
        {
            var combatant = battle.Combatants[i];
            // Combatants come out when their own state turns Activated, so the wait must come
            // before the runtime object can be used.
            RunUntil(() => combatant.State == DefeatableState.Activated, 3f, "enemy " + i + " out");
            var enemy = combatant.RuntimeObject.GetComponent<Enemy>();
            // The kill is tried again on every poll until it returns a value that is not negative
            // and the enemy reports it is dead.
            RunUntil(() => enemy.Kill(hero.gameObject, DamageType.None, ImpactSound.None) >= 0 && enemy.IsDead(), 2f, "enemy " + i + " killed");
        }

        [Fact]
        public void ChosenSlotStartsAtTheStartDoorWithTheHud()
        {
            var hero = StartGame();
            var start = DoorGraph.Instance.StartNode;
            Assert.Equal(start.Room, Game.Navigator.CurrentRoom);
            Assert.InRange(Vector2.Distance(hero.transform.position, DoorOf(start).InsideLocation), 0f, 0.5f);
            Assert.True(hero.gameObject.activeInHierarchy && Game.Hud.gameObject.activeInHierarchy);
            // No UI screen is left on the stack once the hero is in play.
            Assert.Null(Top);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void DoorsLeadToTheirTargetsWithLoadingAndBanksBetweenZonesAndSave()
        {
            var hero = StartGame();
            Game.Navigator.ZoneInventory[AlleyBattleItem] = 1; // the Alley battle won: its doors stay open
            // From the start room to the Alley stays within one zone: there is no loading screen
            // and the Downtown bank stays loaded.
            var seen = WalkThrough(hero);
            Assert.Equal("Alley", Room);
            Assert.InRange(Vector2.Distance(hero.transform.position, DoorOf(RoomNode("Alley").Doors[0]).InsideLocation), 0f, 0.5f);
            Assert.DoesNotContain("LoadingScreen", seen);
            Assert.Contains("Downtown", AkSoundEngine.LoadedBanks);

            // From the Alley to the Docks changes zone: the loading screen appears, Harbor
            // replaces Downtown, and ZoneInventory starts again at 0 for the Alley battle.
            seen = WalkThrough(hero);
            Assert.Equal("Docks", Room);
            Assert.Contains("LoadingScreen", seen);
            Assert.Contains("Harbor", AkSoundEngine.LoadedBanks);
            Assert.DoesNotContain("Downtown", AkSoundEngine.LoadedBanks);
            Assert.Equal(0, Game.Navigator.ZoneInventory[AlleyBattleItem]);

            // Slot 0's saved profile already counts the Docks as discovered, so crossing zones
            // saved the game.
            var saved = new SaveProfile();
            Assert.True(AdvancedPlayerPrefs.GetSaveData("SaveProfile0", saved));
            Assert.Equal(1, saved.HeroProfile.Inventory[RoomNode("Docks").DiscoveredItemID]);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void AlleyBattleLocksSpawnsAtFreeSpawnersWithinItsGroupAndEndsWithTheGoArrow()
        {
            var hero = StartGame();
            WalkThrough(hero);
            var battle = Object.FindObjectOfType<Battle>();
            var barriers = battle.GetComponentsInChildren<EdgeCollider2D>();
            // Barriers start disabled, before the battle has begun.
            Assert.All(barriers, b => Assert.False(b.enabled));
            // Three spawners taken: the first enemy comes out of the free one.
            var spawners = Object.FindObjectsOfType<Spawner>();
            foreach (var taken in spawners.Skip(1)) taken.Reserved = true;

            StartAlleyBattle(hero, battle);
            Assert.All(barriers, b => Assert.True(b.enabled));
            Frames(1);
            // Positions are compared as Vector2, so a difference in z between the enemy and its
            // spawner does not matter.
            Assert.Equal((Vector2)spawners[0].transform.position, (Vector2)battle.Combatants[0].RuntimeObject.transform.position);
            Seconds(1.5f);
            // After 1.5 seconds exactly one combatant is out, so the spawns come out one at a
            // time.
            Assert.Single(battle.Combatants, c => c.State == DefeatableState.Activated);

            // The doors are locked while it runs.
            hero.transform.position = DoorOf(RoomNode("Alley").Doors[1]).transform.position;
            Frames(5);
            Assert.Equal("Alley", Room);

            Kill(battle, 0, hero);
            Kill(battle, 1, hero);
            RunUntil(() => battle.State == DefeatableState.Defeated, 3f, "battle won");
            Assert.NotEmpty(Object.FindObjectsOfType<GoArrow>());
            Assert.All(barriers, b => Assert.False(b.enabled));
            // Winning the battle sets its item to 1 in ZoneInventory; this is what opens the doors
            // later in the zone.
            Assert.Equal(1, Game.Navigator.ZoneInventory[AlleyBattleItem]);
            hero.transform.position = DoorOf(RoomNode("Alley").Doors[1]).transform.position + Vector3.left;
            WalkThrough(hero);
            Assert.Equal("Docks", Room);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void BattleEndsAtItsCompletionWeightAndAnInfiniteOneStartsAgain()
        {
            var hero = StartGame();
            WalkThrough(hero);
            // Two enemies of weight 1: once one is down, the weight left (1) is at most CompletionWeight.
            var battle = Object.FindObjectOfType<Battle>();
            battle.CompletionWeight = 1;
            battle.Infinite = true;
            // The second stays back: the first alone comes out at each start over.
            battle.Combatants[1].Delay = 60f;
            StartAlleyBattle(hero, battle);
            var first = battle.Combatants[0];
            Kill(battle, 0, hero);
            var pooled = first.RuntimeObject;
            bool reset = false;
            // Because of the |=, reset stays true once NotActivated has been seen, so the wait
            // only ends after a full cycle from reset back to Activated.
            RunUntil(() => (reset |= first.State == DefeatableState.NotActivated) && first.State == DefeatableState.Activated, 3f, "infinite battle started again");
            Assert.Equal(DefeatableState.Activated, battle.State);
            // Starting an infinite battle again does not record a win.
            Assert.Equal(0, Game.Navigator.ZoneInventory[AlleyBattleItem]);

            // Back in its pool, the first enemy comes out at the next start over; its death frees its group's slot once.
            hero.Invincible = true;
            // The enemy's transform counts as despawned only once the named pool no longer reports
            // it.
            RunUntil(() => !PoolManager.Pools[Host.Enemies.PoolName].IsSpawned(pooled.transform), Entity.DESTROY_DELAY + 1f, "first enemy back in its pool");
            Kill(battle, 0, hero);
            // The reference check shows the same pooled object was spawned again, not a new
            // instance.
            RunUntil(() => first.RuntimeObject == pooled, 3f, "the pooled enemy spawned again");
            // With Infinite off, the next kill brings the remaining weight to CompletionWeight and
            // ends the battle instead of starting it again.
            battle.Infinite = false;
            Kill(battle, 0, hero);
            RunUntil(() => battle.State == DefeatableState.Defeated, 3f, "battle over at its completion weight");
            // The group's count of enemies alive is back to 0, so repeated deaths did not take the
            // count below zero.
            Assert.Equal(0, battle.BattleGroups[0].CurrentAlive);
            // The delayed second combatant never came out before the battle ended.
            Assert.Equal(DefeatableState.NotActivated, battle.Combatants[1].State);
            Assert.Equal(1, Game.Navigator.ZoneInventory[AlleyBattleItem]);
        }

        /// <summary>A raised barrier cuts the Alley's navigation map until the battle is over.</summary>
        [Fact]
        public void AnEnemySentBehindARaisedBarrierStopsThereAndGetsThroughOnceTheBattleEnds()
        {
            var hero = StartGame();
            WalkThrough(hero);
            var battle = Object.FindObjectOfType<Battle>();
            StartAlleyBattle(hero, battle);
            // The grunt starts at x 3, before the east barrier.
            var grunt = Object.Instantiate(Host.Enemies.Prefab("Grunt"), new Vector3(3f, 2f, 0f), Quaternion.identity).GetComponent<Enemy>();
            grunt.StartAggressive = true;
            // With its own tree disabled, only the director's GoToLocation task moves the grunt.
            grunt.IsBehaviourTreeEnabled = false;
            // Its own GoToLocation task, to a point behind the east barrier (x 6.5).
            var director = new GameObject("Director");
            var bt = director.AddComponent<BehaviourTree>();
            // With runForever off the tree stops after its single task, so isRunning shows whether
            // the grunt is still on its way.
            bt.runForever = false;
            bt.primeNode = new BTAction(new GoToLocation { LocationPoint = new Vector2(8f, 2f) });
            bt.StartGraph(grunt, director.AddComponent<Blackboard>());
            Seconds(3f);
            Assert.True(bt.isRunning);
            // Three seconds later the grunt is still running its task and waits between x 5.5 and
            // the barrier at 6.5.
            Assert.InRange(grunt.transform.position.x, 5.5f, 6.5f);

            Kill(battle, 0, hero);
            Kill(battle, 1, hero);
            // Once both enemies are dead the barrier drops, and the task finishes with the grunt
            // within 0.2 units of (8, 2).
            RunUntil(() => !bt.isRunning, 3f, "the grunt at its point");
            Assert.Equal(Status.Success, bt.rootStatus);
            Assert.InRange(Vector2.Distance(grunt.transform.position, new Vector2(8f, 2f)), 0f, 0.2f);
        }

        [Fact]
        public void BattleStartsOnTheFirstDoorExitAfterItWakesOnly()
        {
            var hero = StartGame();
            var grunt = Host.Enemies.Prefab("Grunt");
            // The weight is set on the prefab itself, so both battles built below spawn a grunt of
            // weight 1.
            grunt.GetComponent<Enemy>().BattleWeight = 1;
            var spawner = new GameObject("Spawner").AddComponent<Spawner>();
            Battle NewBattle(string name)
            {
                using (Engine.BuildScope())
                {
                    var go = new GameObject(name);
                    go.AddComponent<Persistable>();
                    var b = go.AddComponent<Battle>();
                    // Each battle has a single combatant from the grunt prefab, placed at the
                    // shared spawner.
                    b.Combatants.Add(new Battle.Combatant { Prefab = grunt, Location = spawner });
                    return b;
                }
            }
            Battle battle = NewBattle("Battle"), hidden = NewBattle("Hidden");
            // The hidden battle is inactive before any door exit happens.
            hidden.gameObject.SetActive(false);
            Frames(2);
            // Two frames after waking, the battle is still not activated; a door exit is what
            // starts it.
            Assert.Equal(DefeatableState.NotActivated, battle.State);
            ExitAt(hero, DoorGraph.Instance.StartNode);
            Assert.Equal(DefeatableState.Activated, battle.State);
            Frames(1);
            Assert.Equal((Vector2)spawner.transform.position, (Vector2)battle.Combatants[0].RuntimeObject.transform.position);

            // Inactive at its first door exit, it does not start on a later one.
            hidden.gameObject.SetActive(true);
            ExitAt(hero, DoorGraph.Instance.StartNode);
            Assert.Equal(DefeatableState.NotActivated, hidden.State);
        }

        [Fact]
        public void TotemStartsItsBattleAndGivesItsRewardOnceWon()
        {
            var hero = StartGame();
            ExitAt(hero, RoomNode("Docks").Doors[0]);
            var totem = Object.FindObjectOfType<BattleTotem>();
            // The pan and hold timings are shortened so the camera sequence fits within the waits
            // below.
            totem.PrePanDuration = totem.PanDuration = totem.HoldBeforeDropDuration = 0.2f;
            totem.HoldAfterDropDuration = 0.6f;
            // The hero is placed 0.8 units west of the totem so that his punch reaches it.
            hero.transform.position = totem.transform.position + new Vector3(-0.8f, 0f, 0f);
            Frames(1);
            hero.AttackQueue.TryAddAttack(Hero.AttackType.Punch);
            RunUntil(() => totem.Battle.State == DefeatableState.Activated, 1f, "totem battle started by a hit");

            Kill(totem.Battle, 0, hero);
            Kill(totem.Battle, 1, hero);
            // After the win the camera first follows a target and then returns to Gameplay mode;
            // the reward is checked only after that return.
            RunUntil(() => Game.CameraController.Mode == CameraMode.FollowTarget, 3f, "pan to the totem");
            RunUntil(() => Game.CameraController.Mode == CameraMode.Gameplay, 3f, "pan back");
            Assert.Equal(1, hero.HeroProfile.Inventory[Host.Scenes.DocksTotemID]);
            // The reward is given once: the totem loses its Persistable and its world collider.
            Assert.Null(totem.GetComponent<Persistable>());
            Assert.False(totem.WorldCollider.enabled);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void GameModeSwitchesFollowTheModeOfTheRoomExited()
        {
            var hero = StartGame();
            // true includes inactive switches, so the hidden ones are found as well.
            var switches = Game.Hud.GetComponentsInChildren<GameModeSwitch>(true);
            Assert.Contains(switches, s => s.ActiveMode == GameMode.Driving);
            // At the start only the switches for Free mode are shown.
            Assert.All(switches, s => Assert.Equal(s.ActiveMode == GameMode.Free, s.gameObject.activeSelf));
            // Only a door exit re-evaluates them.
            Game.GameMode = GameMode.Driving;
            Frames(2);
            Assert.All(switches, s => Assert.Equal(s.ActiveMode == GameMode.Free, s.gameObject.activeSelf));

            // Leaving the Docks by its second door sets the mode to Free; walking east from there
            // reaches the Highway, whose mode is Driving.
            ExitAt(hero, RoomNode("Docks").Doors[1]);
            Assert.Equal(GameMode.Free, Game.GameMode);
            WalkThrough(hero);
            Assert.Equal("Highway", Room);
            Assert.Equal(GameMode.Driving, Game.GameMode);
            Assert.All(switches, s => Assert.Equal(s.ActiveMode == GameMode.Driving, s.gameObject.activeSelf));
        }

        [Fact]
        public void CameraKeepsTheHeroInItsDeadzoneFollowsATargetAndShakes()
        {
            var hero = StartGame();
            var camera = Game.CameraController;
            // The deadzone runs from (-1, -1) to (3, 1) relative to the camera.
            camera.DeadzoneBottomLeft = new Vector2(-1f, -1f);
            camera.DeadzoneTopRight = new Vector2(3f, 1f);
            Frames(1);
            Vector3 start = camera.transform.position;
            Assert.Equal(-10f, start.z);

            // Within the deadzone the camera stays; past its edge it follows just enough.
            hero.transform.position = (Vector2)start + new Vector2(2.5f, 0.5f);
            Frames(1);
            Assert.Equal(start, camera.transform.position);
            // An offset of (-3, 2) is 2 past the left edge at -1 and 1 past the top edge at 1, so
            // the camera moves by (-2, +1) and keeps z at -10.
            hero.transform.position = (Vector2)start + new Vector2(-3f, 2f);
            Frames(1);
            Assert.Equal(new Vector3(start.x - 2f, start.y + 1f, -10f), camera.transform.position);

            var target = new GameObject("Target").transform;
            target.position = new Vector3(20f, 5f, 0f);
            camera.Target = target;
            camera.Mode = CameraMode.FollowTarget;
            Frames(1);
            // In FollowTarget mode the camera sits one unit left of the target (20, 5) on x, at
            // its y.
            Assert.Equal(new Vector3(19f, 5f, -10f), camera.transform.position);

            camera.Shake(0.5f, 0.2f);
            Frames(1);
            Assert.NotEqual(new Vector3(19f, 5f, -10f), camera.transform.position);
            Seconds(0.25f);
            // A quarter of a second after the shake, the camera is back at its resting position.
            Assert.Equal(new Vector3(19f, 5f, -10f), camera.transform.position);
        }

        [Fact]
        public void TakenWonAndOpenedStaySoWhenTheirRoomLoadsAgain()
        {
            var hero = StartGame();
            var heartPiece = GameObject.Find("HeartPiece");
            hero.transform.position = heartPiece.transform.position;
            // The comparison uses Unity's overloaded equality, so it is true once the heart piece
            // has been destroyed.
            RunUntil(() => heartPiece == null, 2f, "heart piece taken");

            WalkThrough(hero);
            var battle = Object.FindObjectOfType<Battle>();
            var gates = new MonoBehaviour[] { Object.FindObjectOfType<SlamGate>(), Object.FindObjectOfType<ChargeGate>() };
            // What a won battle and opened gates do.
            foreach (var kept in gates.Select(g => g.GetComponent<Persistable>()).Append(battle.GetComponent<Persistable>()))
                kept.PersistToInventory();

            // Going back west to the first room, the heart piece is not created again.
            WalkThrough(hero, east: false);
            Assert.Null(GameObject.Find("HeartPiece"));
            WalkThrough(hero);
            // Back in the Alley the won battle is gone, and the gates are still there but have no
            // Persistable.
            Assert.Null(Object.FindObjectOfType<Battle>());
            Assert.NotNull(Object.FindObjectOfType<SlamGate>());
            Assert.Null(Object.FindObjectOfType<SlamGate>().GetComponent<Persistable>());
            Assert.Null(Object.FindObjectOfType<ChargeGate>().GetComponent<Persistable>());
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void QuitFromThePauseMenuGoesToTheMainMenuAndASlotStartsAgain()
        {
            StartGame();
            Click("PauseButton");
            Click("QuitButton");
            Click("NoButton");
            RunUntil(() => Top == "MainMenu" && Gameplay.Instance == null, 5f, "main menu");
            // An index of -1 means no save slot is in use after quitting.
            Assert.Equal(-1, SaveSystem.Instance.CurrentSaveProfileIndex);
            Assert.Null(Object.FindObjectOfType<Hero>());

            Click("PlayButton");
            Click("SaveSlot0");
            // The && checks run in order, so Room and Game.Hero are read only once a new Gameplay
            // instance exists.
            RunUntil(() => Gameplay.Instance != null && Room == "Plaza" && Game.Hero.TransitionState == Hero.TransitionType.None
                && Vector2.Distance(Game.Hero.transform.position, DoorOf(DoorGraph.Instance.StartNode).InsideLocation) < 0.5f, 8f, "back in the game");
            Assert.Null(Top);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void RoomSelectTakesTheHeroToTheFirstDoorOfTheRoom()
        {
            var hero = StartGame();
            Click("PauseButton");
            Click("CheatsButton");
            Click("RoomSelectButton");
            var seen = new HashSet<string>();
            // Room buttons are found by their caption rather than by their object name.
            Click(null, "Alley");
            // A teleport loads its room behind the loading screen, even within a zone.
            RunUntil(() => { seen.Add(Top); return Room == "Alley"; }, 3f, "Alley loaded");
            Assert.Contains("LoadingScreen", seen);
            Click("CheatsCloseButton");
            Click("ResumeButton");
            // Room select starts the door exit by itself, so only the wait is needed here, not
            // ExitDoor.
            WaitForDoorExit(hero, RoomNode("Alley").Doors[0]);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void RoomOpenedDirectlyBootstrapsThroughItsFirstDoorOnce()
        {
            // Loading a room scene directly, without the menus, makes it bootstrap by itself.
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow("Docks");
            RunUntil(() => Gameplay.Instance != null && Room == "Docks" && Game.Hero.TransitionState == Hero.TransitionType.None
                && Vector2.Distance(Game.Hero.transform.position, DoorOf(RoomNode("Docks").Doors[0]).InsideLocation) < 0.5f, 5f, "hero in Docks");
            // The bootstrap puts the game on save slot 0 and brings the hero out of the room's
            // first door.
            Assert.Equal(0, SaveSystem.Instance.CurrentSaveProfileIndex);
            // BootstrappedDoor is null once the bootstrap has run, so it does not take effect a
            // second time.
            Assert.Null(Bootstrapper.BootstrappedDoor);
            Assert.Empty(LoggedErrors());
        }
    }
}
