/*
 * Tests the driving part of the game. Drive sends the hero through the teleport door and waits
 * until the hero's car is on the road grid with no UI open. The road is DrivingTarget: it scrolls,
 * and its cells, addressed by lane and slot, each hold at most one navigator, read back with
 * GetOccupant. Key taps W, S, A and D for up, down, rocket and boost. Touch drags on TouchPanel:
 * vertical drags on the left of the screen change lane, and a touch held on the right fires. Other
 * helpers count posted sounds, kill every enemy, jump the road to a section, and spawn single
 * enemies on a stopped road.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Driving;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Beltenix.Tests
{
    public class DrivingTests : GameTest
    {
        /// <summary>From the start into the Highway: the hero's car on the road, ready.</summary>
        private static HeroCar Drive(int heroHealth = 0)
        {
            var hero = StartGame();
            // Health is only set when a positive value is given.
            if (heroHealth > 0) hero.Health.Set(heroHealth);
            // The hero is sent through the teleport door, which leads to the driving scene.
            Gameplay.Instance.Navigator.ExitDoor(hero, DoorGraph.Instance.DendyTeleportDoor);
            // Up to 10 s for the car to exist, be placed on the grid, have no UI on top and the
            // hero's transition to be finished.
            RunUntil(() => HeroCar.Instance != null && HeroCar.Instance.DrivingGridNavigator.IsInDrivingGrid
                && BeltenixGame.Instance.UIStack.Peek() == null && hero.TransitionState == Hero.TransitionType.None, 10f, "the car on the road");
            return HeroCar.Instance;
        }

        private static void Key(KeyCode key)
        {
            // One frame down and one frame up, so the car sees a single key press.
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>A touch on the hero's touch panel, from one screen point (pixels) to another over the frames; released unless held.</summary>
        private static PointerEventData Touch(Vector2 from, Vector2 to, int frames, bool release = true)
        {
            // Unlike the comic drag, each frame runs before its move. The returned data lets a
            // caller release a held touch later.
            var touch = ExecuteEvents.Press(Program.Find("TouchPanel"), from);
            for (int i = 1; i <= frames; i++)
            {
                Frames(1);
                ExecuteEvents.Move(touch, Vector2.Lerp(from, to, i / (float)frames));
            }
            if (release) ExecuteEvents.Release(touch);
            Frames(1);
            return touch;
        }

        /// <summary>
        /// Counts every posted event with that name, so the difference between two counts is the
        /// number of new posts.
        /// </summary>
        private static int Posted(string name) => AkSoundEngine.PostedEvents.Count(e => e.EventName == name);

        [Fact]
        public void CarChangesLaneBoostsFiresAndOverheats()
        {
            var car = Drive();
            var nav = car.DrivingGridNavigator;
            // W moves the car from its starting lane 2 up to lane 3.
            Key(KeyCode.W);
            Assert.Equal(3, nav.Lane);
            Seconds(0.5f);
            // A 200-pixel downward drag on the left of the screen takes the car one lane down,
            // back to 2.
            Touch(new Vector2(300f, 500f), new Vector2(300f, 300f), 4);
            Assert.Equal(2, nav.Lane);

            // One second into a boost the car sits in slot 1 and the road scrolls faster than 10.
            Key(KeyCode.D);
            Seconds(1f);
            Assert.True(car.IsBoosting && nav.Slot == 1 && DrivingTarget.Instance.ScrollSpeed > 10f);
            RunUntil(() => Status.StateName(car) != HeroCar.STATE_KEY_BOOST, 3f, "the boost's end");

            // Held fire: shots from both barrels, heat up to overheating, then no shots until it has cooled.
            int shots = Posted("Car_Shoot");
            // A touch on the right of the screen, moved one pixel and not released, keeps firing.
            var hold = Touch(new Vector2(1500f, 500f), new Vector2(1501f, 500f), 2, false);
            Seconds(0.5f);
            Assert.True(Posted("Car_Shoot") > shots + 3);
            // Each shot's y sign relative to the car's centre; two distinct signs mean shots above
            // and below it, one from each barrel.
            var barrels = Object.FindObjectsOfType<DrivingProjectile>().Select(b => Mathf.Sign(b.transform.position.y - car.transform.position.y)).Distinct();
            Assert.Equal(2, barrels.Count());
            RunUntil(() => car.IsOverheated, 3f, "overheated");
            Frames(2);
            shots = Posted("Car_Shoot");
            Seconds(0.5f);
            Assert.Equal(shots, Posted("Car_Shoot"));
            // Heat value and HUD bar fill are saved at overheating so the bar can be checked
            // against the heat later.
            float heat = car.Overheat, bar = Gameplay.Instance.Hud.CarHeatBar.Fill.fillAmount;
            ExecuteEvents.Release(hold);
            RunUntil(() => !car.IsOverheated, 4f, "cooled");
            float cooledBar = Gameplay.Instance.Hud.CarHeatBar.Fill.fillAmount;

            // Rockets while ammo lasts, one per two seconds.
            car.RocketAmmo = 2;
            // With 2 rockets, two quick A presses fire once: the second press comes within two
            // seconds and uses no ammo.
            Key(KeyCode.A);
            Key(KeyCode.A);
            Assert.Equal(1, car.RocketAmmo);
            Frames(6);
            Assert.Single(Object.FindObjectsOfType<CarRocketProjectile>());
            Assert.Equal(heat, bar, 0.02f);
            Assert.Equal(0f, cooledBar, 0.02f);
        }

        [Fact]
        public void CarDiesAndTheHeroWalksBackInAtTheStartDoor()
        {
            var car = Drive(5);
            var hero = Gameplay.Instance.Hero;
            // While the car is driven, the hero reads full health even though 5 was set before.
            Assert.Equal(hero.Health.MaxValue, hero.Health.Value);
            car.Hurt(DrivingTarget.Instance.gameObject, 3, DamageType.None, ImpactSound.None);
            Assert.Equal(car.Health.MaxValue - 3, car.Health.Value);
            // Hits one frame apart: the second 3 is ignored because of the first hit's
            // invincibility.
            Frames(1);
            // A hit gives half a second of invincibility.
            car.Hurt(DrivingTarget.Instance.gameObject, 3, DamageType.None, ImpactSound.None);
            Assert.Equal(car.Health.MaxValue - 3, car.Health.Value);
            // After 0.6 s that invincibility has ended, so the 100-point hit kills the car.
            Seconds(0.6f);
            car.Hurt(DrivingTarget.Instance.gameObject, 100, DamageType.None, ImpactSound.None);
            Assert.True(car.IsDead());
            // Death slows time to a quarter until the hero is back in the start room.
            Assert.Equal(0.25f, Time.timeScale);
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom?.name == "Plaza" && hero.TransitionState == Hero.TransitionType.None, 10f, "back at the start");
            Assert.True(AkSoundEngine.WasPosted("Car_Exploded"));
            Assert.Null(HeroCar.Instance);
            Assert.Equal(1f, Time.timeScale);
            // Back on foot, the hero has the 5 health set before the drive.
            Assert.Equal(5, hero.Health.Value);
            Assert.Equal(1, hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.TimesKilledByCar]);
            Assert.Same(DoorGraph.Instance.StartNode.Room, Gameplay.Instance.Navigator.CurrentRoom);
        }

        [Fact]
        public void RocketPickupsAddAmmoAndRandomActivatorsSwitchTheirObjects()
        {
            var car = Drive();
            // With ammo at 2, the open road's two pick-ups bring the car to its maximum.
            car.RocketAmmo = 2;
            // The open road's two pick-ups: both are taken, the second one at full ammo.
            RunUntil(() => !GameObject.Find("Road").transform.Cast<Transform>().Any(t => t.name == "RocketPickup"), 4f, "pick-ups taken");
            Assert.Equal(car.MaxRocketAmmo, car.RocketAmmo);

            var section = Object.FindObjectsOfType<LoopingSection>().Single(s => s.name == "TruckSection");
            var copies = section.GetComponentsInChildren<LoopingSectionPiece>(true);
            LoopingSectionPiece next = null;
            // Each piece change reports the copy just left; the other copy is the one now coming
            // in.
            section.LoopingSectionPieceChanged += exited => next = copies.FirstOrDefault(c => c != exited);
            foreach (var show in new[] { 0f, 1f })
            {
                // With every activator at 0 and then at 1, the copy coming in must show all or
                // none of its objects.
                foreach (var activator in section.GetComponentsInChildren<RandomActivator>(true)) activator.ShowProbability = show;
                next = null;
                RunUntil(() => next != null && next.gameObject.activeSelf, 4f, "a loop");
                Assert.All(next.GetComponentsInChildren<RandomActivator>(true), a => Assert.Equal(show > 0f, a.gameObject.activeSelf));
            }
        }

        /// <summary>Kills every living enemy (as the quantum section or a cheat does) each frame until the condition holds.</summary>
        private static void KillUntil(System.Func<bool> done, float seconds, string what)
        {
            RunUntil(() =>
            {
                // Already dead enemies are included, and Kill is called on them too.
                foreach (var enemy in Object.FindObjectsOfType<Enemy>())
                    enemy.Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
                return done();
            }, seconds, what);
        }

        private static int Living() => Object.FindObjectsOfType<Enemy>().Count(e => !e.IsDead());

        /// <summary>
        /// Single throws unless exactly one section of type T has that name.
        /// </summary>
        private static T Section<T>(string name) where T : LoopingSection => Object.FindObjectsOfType<T>().Single(s => s.name == name);

        /// <summary>Puts the road just before a section (skipping the ones between).</summary>
        private static void SkipTo(float x) => DrivingTarget.Instance.transform.position = new Vector3(x - 1f, DrivingScene.RoadY, 0f);

        [Fact]
        public void LoopingSectionRepeatsItsPieceUntilItsBattlesAreDoneThenMovesOn()
        {
            Drive();
            var road = DrivingTarget.Instance.transform;
            var section = Section<LoopingBattleSection>("TruckSection");
            int loops = 0;
            bool stopped = false;
            // A null piece means the section stopped looping; any other piece counts a loop.
            section.LoopingSectionPieceChanged += piece => { if (piece == null) stopped = true; else loops++; };
            RunUntil(() => loops == 3, 8f, "two loops");
            // While looping, the road sits 50 units above its resting height and stays inside the
            // first piece's span.
            Assert.Equal(DrivingScene.RoadY + 50f, road.position.y, 0.01f);
            Assert.InRange(road.position.x, DrivingScene.Section1X - 1f, DrivingScene.Section1X + DrivingScene.PieceWidth);
            Assert.All(section.Battles, b => Assert.NotEqual(DefeatableState.Defeated, b.State));

            // Killing every enemy each frame defeats all the section's battles; the section then
            // stops, the road drops back and it moves past the piece.
            KillUntil(() => stopped, 12f, "the section's end");
            Assert.All(section.Battles, b => Assert.Equal(DefeatableState.Defeated, b.State));
            Assert.Equal(DrivingScene.RoadY, road.position.y, 0.01f);
            RunUntil(() => road.position.x > DrivingScene.Section1X + DrivingScene.PieceWidth + 5f, 1f, "moving on");
            Assert.False(stopped && loops > 99);
        }

        [Fact]
        public void QuantumSectionStartsEachPairsLoopBattleThenKillsEveryEnemyOneByOne()
        {
            Drive();
            var section = Section<LoopingQuantumBossBattleSection>("QuantumSection");
            bool stopped = false;
            section.LoopingSectionPieceChanged += piece => stopped |= piece == null;
            SkipTo(DrivingScene.Section3X);
            var pair = section.BattlePairs[0];
            // Waits until the first pair's start battle and the quantum battle have both spawned
            // their first combatant.
            RunUntil(() => pair.BattleStart.Combatants[0].RuntimeObject != null && section.QuantumBattle.Combatants[0].RuntimeObject != null, 3f, "the battles");
            // Killing the start battle's combatant activates that pair's loop battle and the next
            // pair's start battle, but not its loop.
            pair.BattleStart.Combatants[0].RuntimeObject.GetComponent<Enemy>().Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
            RunUntil(() => pair.BattleLoop.State == DefeatableState.Activated, 2f, "the pair's loop battle");
            Assert.Equal(DefeatableState.Activated, section.BattlePairs[1].BattleStart.State);
            Assert.Equal(DefeatableState.NotActivated, section.BattlePairs[1].BattleLoop.State);

            RunUntil(() => Living() == 3, 2f, "boss, truck and masher");
            // Killing the quantum battle's combatant defeats that battle, the first pair's loop
            // and the second pair's start.
            section.QuantumBattle.Combatants[0].RuntimeObject.GetComponent<Enemy>().Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
            RunUntil(() => section.QuantumBattle.State == DefeatableState.Defeated, 2f, "the quantum battle won");
            Assert.Equal(DefeatableState.Defeated, pair.BattleLoop.State);
            Assert.Equal(DefeatableState.Defeated, section.BattlePairs[1].BattleStart.State);
            // The others die one every 0.666 s (the first at once); the section loops on until the last is dead.
            Seconds(0.6f);
            Assert.True(Living() >= 1);
            RunUntil(() =>
            {
                // Every frame, the section must not have stopped while an enemy is still alive.
                Assert.False(stopped && Living() > 0);
                return stopped;
            }, 5f, "the section's end");
        }

        [Fact]
        public void MineBossDropsMinesAndItsWreckSmashesTheCarThenFlashesOut()
        {
            var car = Drive();
            var section = Section<LoopingBattleSection>("MineBossSection");
            SkipTo(DrivingScene.Section2X);
            RunUntil(() => section.Battles[0].Combatants[0].RuntimeObject != null, 3f, "the boss");
            var boss = section.Battles[0].Combatants[0].RuntimeObject.GetComponent<MineBossTruck>();
            var bossNav = boss.GetComponent<DrivingGridNavigator>();
            // It changes lane and shoots before each drop, and its tree goes on after the drop (which allows no AI).
            int startLane = bossNav.Lane;
            bool shot = false;
            DrivingProp mine = null;
            RunUntil(() =>
            {
                // shot records whether the boss was ever in its shoot state before a mine
                // appeared.
                shot |= Status.StateName(boss) == Truck.ATTACK_KEY_SHOOT;
                return (mine = Object.FindObjectsOfType<DrivingProp>().FirstOrDefault(m => m.name == "Mine(Clone)")) != null;
            }, 5f, "a mine dropped");
            Assert.True(shot);
            int mineLane = bossNav.Lane;
            // The boss changed lane before dropping the mine.
            Assert.NotEqual(startLane, mineLane);
            while (car.DrivingGridNavigator.Lane != mineLane) Key(car.DrivingGridNavigator.Lane < mineLane ? KeyCode.W : KeyCode.S);
            int health = car.Health.Value;
            RunUntil(() => mine.IsDead(), 3f, "the mine hitting the car");
            Assert.True(car.Health.Value < health);
            // The boss goes back to shooting after the drop.
            RunUntil(() => Status.StateName(boss) == Truck.ATTACK_KEY_SHOOT, 4f, "the boss shooting again");

            boss.Kill(car.gameObject, DamageType.None, ImpactSound.None);
            // Mines still on the road between them would be smashed first.
            foreach (var other in Object.FindObjectsOfType<DrivingProp>()) Object.Destroy(other.gameObject);
            int lane = boss.GetComponent<DrivingGridNavigator>().Lane;
            while (car.DrivingGridNavigator.Lane != lane) Key(car.DrivingGridNavigator.Lane < lane ? KeyCode.W : KeyCode.S);
            // The wreck's smash costs the car exactly 2 health before the boss starts flashing
            // out.
            Seconds(0.6f);
            health = car.Health.Value;
            RunUntil(() => boss.FlashingOut, 4f, "the wreck smashing the car");
            Assert.Equal(health - 2, car.Health.Value);
            // After the fade time every renderer of the boss is off and its battle counts as
            // defeated.
            Seconds(DyingState.FADE_TIME);
            Assert.All(boss.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
            Assert.Equal(DefeatableState.Defeated, section.Battles[0].State);
        }

        /// <summary>A driving enemy put on the grid by a spawner of its own (on a stopped road: no section starts).</summary>
        private static T Spawn<T>(string kind, int lane, int slot) where T : Component
        {
            // A stopped road keeps the enemy in its cell and reaches no section.
            DrivingTarget.Instance.ScrollSpeed = 0f;
            var go = Object.Instantiate(DrivingScene.Prefab(kind));
            var spawner = new GameObject("Spawner").AddComponent<DrivingSpawner>();
            spawner.Lane = lane;
            spawner.Slot = slot;
            // The cell's road-local point goes through the road's transform into world space, so
            // the enemy starts in its cell.
            go.transform.position = DrivingTarget.Instance.transform.TransformPoint(DrivingScene.Cell(lane, slot));
            spawner.Setup(go);
            return go.GetComponent<T>();
        }

        [Fact]
        public void EnemiesEnterFreeCellsChangeLaneAndAttackWhenTheirRequirementsHold()
        {
            var car = Drive();
            var nav = car.DrivingGridNavigator;
            // The mine on the open road, in lane 1.
            Key(KeyCode.S);
            int health = car.Health.Value;
            RunUntil(() => car.Health.Value < health, 3f, "the mine's hit");
            Assert.True(GameObject.Find("Road").transform.Find("Mine").GetComponent<DrivingProp>().IsDead());

            var battle = Section<LoopingBattleSection>("TruckSection").Battles[0];
            RunUntil(() => battle.Combatants.All(c => c.RuntimeObject != null), 3f, "truck and masher");
            var truck = battle.Combatants[0].RuntimeObject.GetComponent<Truck>();
            var masher = battle.Combatants[1].RuntimeObject.GetComponent<Masher>();
            var truckNav = truck.GetComponent<DrivingGridNavigator>();
            var masherNav = masher.GetComponent<DrivingGridNavigator>();
            // The truck takes lane 0, slot 3.
            Assert.Same(truckNav, DrivingTarget.Instance.GetOccupant(0, 3));
            // The masher's cell (lane 1, slot 0) is the car's: it waits off the grid until the car leaves it.
            Frames(10);
            Assert.False(masherNav.IsInDrivingGrid);
            // Once the car moves up, the waiting masher takes its cell (1, 0).
            Key(KeyCode.W);
            Assert.Same(masherNav, DrivingTarget.Instance.GetOccupant(1, 0));

            // The truck drives into the car's lane and shoots; the masher, one lane below in the same slot, rams upward.
            RunUntil(() => truckNav.Lane == nav.Lane && Status.StateName(truck) == Truck.ATTACK_KEY_SHOOT, 4f, "the truck shooting from the car's lane");
            // The masher must be idle and the car no longer invincible from the last hit, so the
            // next ram's damage counts.
            RunUntil(() => Status.StateName(masher) == "Idle" && !car.IsInvincible, 4f, "the masher between rams");
            RunUntil(() => Status.StateName(masher) == Masher.ATTACK_KEY_UP, 3f, "the masher ramming");
            health = car.Health.Value;
            RunUntil(() => car.Health.Value < health, 1f, "the car hit");

            // A truck's beam that ended on its own is let go: the pool's next beam lives on when the truck dies.
            var beamObject = new GameObject("Beam");
            beamObject.SetActive(false);
            var beamPrefab = beamObject.AddComponent<DrivingBeam>();
            beamPrefab.Duration = 0.1f;
            var pool = PathologicalGames.PoolManager.Pools[DrivingProjectile.SPAWN_POOL_DRIVING];
            var beam = pool.Spawn(beamPrefab.transform, Vector3.zero, Quaternion.identity).GetComponent<DrivingBeam>();
            beam.gameObject.SetActive(true);
            beam.Setup(truck.gameObject, Vector2.left, 0, DamageType.None, ImpactSound.None, 0f, Hero.AttackType.None);
            // Its short duration ends it and deactivates it; the next spawn from the pool returns
            // the same instance.
            RunUntil(() => !beam.gameObject.activeSelf, 1f, "the beam's end");
            Assert.Same(beam, pool.Spawn(beamPrefab.transform, Vector3.zero, Quaternion.identity).GetComponent<DrivingBeam>());
            // Set up again, now with the car as its source and a long duration, it must outlive
            // the truck's death.
            beam.Setup(car.gameObject, Vector2.right, 0, DamageType.None, ImpactSound.None, 0f, Hero.AttackType.None);
            beam.Duration = 100f;
            bool gone = false;
            truck.OnDeath += () => gone = true;
            truck.Kill(car.gameObject, DamageType.None, ImpactSound.None);
            RunUntil(() => gone, 10f, "the truck gone");
            Assert.True(beam.gameObject.activeSelf);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void AMasherWaitingOffTheGridDoesNotAttack()
        {
            var car = Drive();
            // Hit the mine's wait long enough so the masher's cell is still the car's.
            Key(KeyCode.S); // into lane 1: the masher's spawn cell (slot 0) is the car's
            var battle = Section<LoopingBattleSection>("TruckSection").Battles[0];
            RunUntil(() => battle.Combatants.All(c => c.RuntimeObject != null), 3f, "truck and masher");
            var masher = battle.Combatants[1].RuntimeObject.GetComponent<Masher>();
            // Each of 240 frames, the masher is still off the grid and never in its ram state.
            for (int i = 0; i < 240; i++)
            {
                Frames(1);
                Assert.False(masher.GetComponent<DrivingGridNavigator>().IsInDrivingGrid);
                Assert.NotEqual(Masher.ATTACK_KEY_UP, Status.StateName(masher));
            }
        }

        [Fact]
        public void BombsHitWhateverHoldsTheMarkedCellWhenTheyLand()
        {
            var car = Drive();
            // A bomber at lane 4, slot 3 marks cell (2, 0), the car's starting cell.
            Spawn<Bomber>("Bomber", 4, 3);
            BomberProjectile bomb = null;
            RunUntil(() => (bomb = Object.FindObjectsOfType<BomberProjectile>().FirstOrDefault()) != null, 4f, "a bomb");
            Assert.Equal(DrivingScene.Cell(2, 0), (Vector2)bomb.transform.localPosition);
            // The car moves up out of the marked cell, and a truck with its tree off is put there.
            Key(KeyCode.W);
            var truck = Spawn<Truck>("Truck", 2, 0);
            truck.IsBehaviourTreeEnabled = false;
            int health = car.Health.Value;
            // The bomb kills whatever holds the cell when it lands: the truck dies and the car
            // loses nothing.
            RunUntil(() => AkSoundEngine.WasPosted("Flying_Bomb_Exploded"), 3f, "the bomb landing");
            Assert.True(truck.IsDead());
            Assert.Equal(health, car.Health.Value);
        }

        [Fact]
        public void QuantumBossLeavesCalmInPlaceShootsAndBlocksTheMachineGunButNotRockets()
        {
            var car = Drive();
            var boss = Spawn<QuantumBossTruck>("QuantumBoss", 2, 3);
            Frames(2);
            Assert.Equal("CalmState", Status.StateName(boss));
            RunUntil(() => Status.StateName(boss) == Truck.ATTACK_KEY_SHOOT, 4f, "the boss's first shot");
            // With the tree off, the boss stays shielded in place under fire.
            boss.IsBehaviourTreeEnabled = false;
            // 0.6 s of machine-gun fire does no damage, plays the block sound and shows the
            // shield-on animation.
            var hold = Touch(new Vector2(1500f, 500f), new Vector2(1501f, 500f), 2, false);
            Seconds(0.6f);
            ExecuteEvents.Release(hold);
            Assert.Equal(boss.Health.MaxValue, boss.Health.Value);
            Assert.True(AkSoundEngine.WasPosted("QuantumBoss_Block"));
            Assert.Equal(boss.ShieldOnAnimation, boss.Shield.GetCurrentAnimatorClipInfo(0)[0].clip);
            car.RocketAmmo = 1;
            // A single rocket gets through the block and does 3 damage.
            Key(KeyCode.A);
            RunUntil(() => boss.Health.Value == boss.Health.MaxValue - 3, 1.5f, "the rocket's hit");
            // After ShieldDuration the shield-off animation plays.
            Seconds(boss.ShieldDuration);
            Assert.Equal(boss.ShieldOffAnimation, boss.Shield.GetCurrentAnimatorClipInfo(0)[0].clip);
        }

        [Fact]
        public void LaneChangesShoveTheCarInTheWayAndABlockedChangeIsRetried()
        {
            var car = Drive();
            var nav = car.DrivingGridNavigator;
            // A masher with its tree off is placed at (1, 0), right below the car.
            var masher = Spawn<Masher>("Masher", 1, 0);
            masher.IsBehaviourTreeEnabled = false;
            var shoved = masher.GetComponent<DrivingGridNavigator>();
            RunUntil(() => !shoved.IsMoving, 2f, "the masher in place");
            // S moves the car to lane 1 and shoves the masher down to lane 0, where it flinches
            // down.
            Key(KeyCode.S);
            Assert.Equal(1, nav.Lane);
            Assert.Equal(0, shoved.Lane);
            Assert.True(shoved.WasShoved);
            RunUntil(() => masher.Animator.GetCurrentAnimatorClipInfo(0)[0].clip == masher.FlinchDownAnimation, 1f, "the masher flinching down");
            Seconds(1f);
            // The masher cannot go lower: the car's move down is blocked, and retried for a quarter of a second.
            Key(KeyCode.S);
            Assert.Equal(1, nav.Lane);
            // Once the masher moves right out of the way, the retried move puts the car in lane 0
            // within two frames.
            shoved.TryMove(DirectionType.Right);
            Frames(2);
            Assert.Equal(0, nav.Lane);
            // A navigator with no entity, spawned on the car's cell (0, 0), waits off the grid and frees no cell when disabled.
            var plain = new GameObject("Plain").AddComponent<DrivingGridNavigator>();
            plain.transform.SetParent(DrivingTarget.Instance.transform, false);
            // Setup(true) asks for a spawn, but (0, 0) is taken, so the navigator waits off the
            // grid.
            plain.Setup(true);
            plain.enabled = false;
            Assert.Same(nav, DrivingTarget.Instance.GetOccupant(0, 0));
            // It fails a change off the road's edge like any car.
            plain.StartingLane = DrivingTarget.LaneCount - 1;
            plain.Setup();
            Assert.True(plain.IsInDrivingGrid);
            Assert.False(plain.TryMove(DirectionType.Up));
        }

        [Fact]
        public void GodModeRocketsAreFreeAndAnOverheatedCarCannotBoost()
        {
            var car = Drive();
            car.RocketAmmo = 1;
            // An invincible car fires a rocket without using ammo, and the shot still counts in
            // ShotsFiredCar.
            car.Health.Invincible = true;
            Key(KeyCode.A);
            Assert.Equal(1, car.RocketAmmo);
            Assert.Equal(1, Gameplay.Instance.Hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.ShotsFiredCar]);
            // Fire is held until the car overheats; a boost request then fails.
            Touch(new Vector2(1500f, 500f), new Vector2(1501f, 500f), 2, false);
            RunUntil(() => car.IsOverheated, 3f, "overheated");
            Key(KeyCode.D);
            Assert.False(car.IsBoosting);
        }

        [Fact]
        public void TunnelLowersTheForegroundOnTheWayInAndRaisesItOnTheWayOut()
        {
            Drive();
            var foreground = GameObject.Find("ScrollingForeground").transform;
            // The foreground's height before the tunnel is saved to check the drop and the return.
            float y = foreground.localPosition.y;
            SkipTo(DrivingScene.TunnelX);
            RunUntil(() => AkSoundEngine.WasPosted("Tunnel_Enter"), 2f, "the way in");
            // About two seconds after the entry sound, the foreground is 2 units lower.
            Seconds(2.1f);
            Assert.Equal(y - 2f, foreground.localPosition.y, 0.01f);
            RunUntil(() => AkSoundEngine.WasPosted("Tunnel_Exit"), 2f, "the way out");
            // The same time after the exit sound, it is back where it started.
            Seconds(2.1f);
            Assert.Equal(y, foreground.localPosition.y, 0.01f);
        }
    
        [Fact]
        public void PauseStopsTheRoadAndDropsTheCarsHeldFire()
        {
            var car = Drive();
            // Fire is held and never released across the pause.
            Touch(new Vector2(1500f, 500f), new Vector2(1501f, 500f), 2, false);
            Seconds(0.3f);
            Gameplay.Instance.OpenPauseMenu();
            // The road's x and the shot count are saved when the pause menu opens.
            float x = DrivingTarget.Instance.transform.position.x;
            int shots = Posted("Car_Shoot");
            Seconds(0.5f);
            // While paused the road does not move.
            Assert.Equal(x, DrivingTarget.Instance.transform.position.x);
            Program.Find("ResumeButton").GetComponent<UnityEngine.UI.Button>().Press();
            // After resuming the road moves again, but the held touch fires no more shots.
            Seconds(0.5f);
            Assert.True(DrivingTarget.Instance.transform.position.x > x);
            Assert.Equal(shots, Posted("Car_Shoot"));
            // The car holds its cell again after the pause.
            Assert.Same(car.DrivingGridNavigator, DrivingTarget.Instance.GetOccupant(car.DrivingGridNavigator.Lane, car.DrivingGridNavigator.Slot));
        }
    }
}
