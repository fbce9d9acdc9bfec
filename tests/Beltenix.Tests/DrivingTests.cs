using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Driving;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Xunit.Abstractions;

namespace Beltenix.Tests
{
    public class DrivingTests : GameTest
    {
        private readonly ITestOutputHelper output;
        public DrivingTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>From the start into the Highway: the hero's car on the road, ready.</summary>
        private static HeroCar Drive(int heroHealth = 0)
        {
            var hero = StartGame();
            if (heroHealth > 0) hero.Health.Set(heroHealth);
            Gameplay.Instance.Navigator.ExitDoor(hero, DoorGraph.Instance.DendyTeleportDoor);
            RunUntil(() => HeroCar.Instance != null && HeroCar.Instance.DrivingGridNavigator.IsInDrivingGrid
                && BeltenixGame.Instance.UIStack.Peek() == null && hero.TransitionState == Hero.TransitionType.None, 10f, "the car on the road");
            return HeroCar.Instance;
        }

        private static void Key(KeyCode key)
        {
            Input.SetKey(key, true);
            Frames(1);
            Input.SetKey(key, false);
            Frames(1);
        }

        /// <summary>A touch on the hero's touch panel, from one screen point (pixels) to another over the frames; released unless held.</summary>
        private static PointerEventData Touch(Vector2 from, Vector2 to, int frames, bool release = true)
        {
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

        private static int Posted(string name) => AkSoundEngine.PostedEvents.Count(e => e.EventName == name);

        [Fact]
        public void CarChangesLaneBoostsFiresAndOverheats()
        {
            var car = Drive();
            var nav = car.DrivingGridNavigator;
            Key(KeyCode.W);
            Assert.Equal(3, nav.Lane);
            Touch(new Vector2(300f, 500f), new Vector2(300f, 300f), 4);
            Assert.Equal(2, nav.Lane);

            Key(KeyCode.D);
            Seconds(1f);
            Assert.True(car.IsBoosting && nav.Slot == 1 && DrivingTarget.Instance.ScrollSpeed > 10f);
            RunUntil(() => Status.StateName(car) != HeroCar.STATE_KEY_BOOST, 3f, "the boost's end");

            // Held fire: shots from both barrels, heat up to overheating, then no shots until it has cooled.
            int shots = Posted("Car_Shoot");
            var hold = Touch(new Vector2(1500f, 500f), new Vector2(1501f, 500f), 2, false);
            Seconds(0.5f);
            Assert.True(Posted("Car_Shoot") > shots + 3);
            var barrels = Object.FindObjectsOfType<DrivingProjectile>().Select(b => Mathf.Sign(b.transform.position.y - car.transform.position.y)).Distinct();
            Assert.Equal(2, barrels.Count());
            RunUntil(() => car.IsOverheated, 3f, "overheated");
            Frames(2);
            shots = Posted("Car_Shoot");
            Seconds(0.5f);
            Assert.Equal(shots, Posted("Car_Shoot"));
            float heat = car.Overheat, bar = Gameplay.Instance.Hud.CarHeatBar.Fill.fillAmount;
            ExecuteEvents.Release(hold);
            RunUntil(() => !car.IsOverheated, 4f, "cooled");
            float cooledBar = Gameplay.Instance.Hud.CarHeatBar.Fill.fillAmount;

            // Rockets while ammo lasts (the road's pick-ups gave two), one per two seconds.
            Assert.Equal(2, car.RocketAmmo);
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
            Assert.Equal(hero.Health.MaxValue, hero.Health.Value);
            car.Hurt(DrivingTarget.Instance.gameObject, 3, DamageType.None, ImpactSound.None);
            Assert.Equal(car.Health.MaxValue - 3, car.Health.Value);
            Frames(1);
            // A hit gives half a second of invincibility.
            car.Hurt(DrivingTarget.Instance.gameObject, 3, DamageType.None, ImpactSound.None);
            Assert.Equal(car.Health.MaxValue - 3, car.Health.Value);
            Seconds(0.6f);
            car.Hurt(DrivingTarget.Instance.gameObject, 100, DamageType.None, ImpactSound.None);
            Assert.True(car.IsDead());
            Assert.Equal(0.25f, Time.timeScale);
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom?.name == "Plaza" && hero.TransitionState == Hero.TransitionType.None, 10f, "back at the start");
            Assert.True(AkSoundEngine.WasPosted("Car_Exploded"));
            Assert.Null(HeroCar.Instance);
            Assert.Equal(1f, Time.timeScale);
            Assert.Equal(5, hero.Health.Value);
            Assert.Equal(1, hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.TimesKilledByCar]);
            Assert.Same(DoorGraph.Instance.StartNode.Room, Gameplay.Instance.Navigator.CurrentRoom);
        }
    
        [Fact]
        public void RocketPickupsAddAmmoAndRandomActivatorsSwitchTheirObjects()
        {
            var car = Drive();
            car.RocketAmmo = 2;
            // The open road's two pick-ups: both are taken, the second one at full ammo.
            RunUntil(() => !GameObject.Find("Road").transform.Cast<Transform>().Any(t => t.name == "RocketPickup"), 4f, "pick-ups taken");
            Assert.Equal(car.MaxRocketAmmo, car.RocketAmmo);

            var section = Object.FindObjectsOfType<LoopingSection>().Single(s => s.name == "TruckSection");
            var copies = section.GetComponentsInChildren<LoopingSectionPiece>(true);
            LoopingSectionPiece next = null;
            section.LoopingSectionPieceChanged += exited => next = copies.FirstOrDefault(c => c != exited);
            foreach (var show in new[] { 0f, 1f })
            {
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
                foreach (var enemy in Object.FindObjectsOfType<Enemy>())
                    enemy.Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
                return done();
            }, seconds, what);
        }

        private static int Living() => Object.FindObjectsOfType<Enemy>().Count(e => !e.IsDead());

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
            section.LoopingSectionPieceChanged += piece => { if (piece == null) stopped = true; else loops++; };
            RunUntil(() => loops == 3, 8f, "two loops");
            Assert.Equal(DrivingScene.RoadY + 50f, road.position.y, 0.01f);
            Assert.InRange(road.position.x, DrivingScene.Section1X, DrivingScene.Section1X + DrivingScene.PieceWidth);
            Assert.All(section.Battles, b => Assert.NotEqual(DefeatableState.Defeated, b.State));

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
            RunUntil(() => pair.BattleStart.Combatants[0].RuntimeObject != null && section.QuantumBattle.Combatants[0].RuntimeObject != null, 3f, "the battles");
            pair.BattleStart.Combatants[0].RuntimeObject.GetComponent<Enemy>().Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
            RunUntil(() => pair.BattleLoop.State == DefeatableState.Activated, 2f, "the pair's loop battle");
            Assert.Equal(DefeatableState.Activated, section.BattlePairs[1].BattleStart.State);
            Assert.Equal(DefeatableState.NotActivated, section.BattlePairs[1].BattleLoop.State);

            RunUntil(() => Living() == 3, 2f, "boss, truck and masher");
            section.QuantumBattle.Combatants[0].RuntimeObject.GetComponent<Enemy>().Kill(HeroCar.Instance.gameObject, DamageType.None, ImpactSound.None);
            RunUntil(() => section.QuantumBattle.State == DefeatableState.Defeated, 2f, "the quantum battle won");
            Assert.Equal(DefeatableState.Defeated, pair.BattleLoop.State);
            Assert.Equal(DefeatableState.Defeated, section.BattlePairs[1].BattleStart.State);
            // The others die one every 0.666 s; the section loops on until the last is dead.
            var kills = new System.Collections.Generic.List<float>();
            int alive = Living();
            Assert.Equal(2, alive);
            RunUntil(() =>
            {
                if (Living() < alive) { alive = Living(); kills.Add(Time.time); }
                return stopped;
            }, 5f, "the section's end");
            Assert.Equal(2, kills.Count);
            float steps = (kills[1] - kills[0]) / section.EnemyKillDelay;
            Assert.True(steps > 0.9f && Mathf.Abs(steps - Mathf.Round(steps)) < 0.05f, "kills " + steps + " delays apart");
        }
    
        [Fact]
        public void MineBossDropsMinesAndItsWreckSmashesTheCarThenFlashesOut()
        {
            var car = Drive();
            var section = Section<LoopingBattleSection>("MineBossSection");
            SkipTo(DrivingScene.Section2X);
            RunUntil(() => section.Battles[0].Combatants[0].RuntimeObject != null, 3f, "the boss");
            var boss = section.Battles[0].Combatants[0].RuntimeObject.GetComponent<MineBossTruck>();
            DrivingProp mine = null;
            RunUntil(() => (mine = Object.FindObjectsOfType<DrivingProp>().FirstOrDefault(m => m.name == "Mine(Clone)")) != null, 3f, "a mine dropped");
            int health = car.Health.Value;
            RunUntil(() => mine.IsDead(), 3f, "the mine hitting the car");
            Assert.True(car.Health.Value < health);

            boss.Kill(car.gameObject, DamageType.None, ImpactSound.None);
            int lane = boss.GetComponent<DrivingGridNavigator>().Lane;
            while (car.DrivingGridNavigator.Lane != lane) Key(car.DrivingGridNavigator.Lane < lane ? KeyCode.W : KeyCode.S);
            Seconds(0.6f);
            health = car.Health.Value;
            RunUntil(() => boss.FlashingOut, 4f, "the wreck smashing the car");
            var ob = boss.GetComponentInChildren<TruckObstacle>().GetComponent<Collider2D>();
            output.WriteLine(string.Join(", ", Physics2D.OverlapAreaAll(ob.bounds.min, ob.bounds.max).Select(c => c.name + " " + c.transform.position)) + " car " + car.transform.position + " boss " + boss.transform.position);
            Assert.Equal(health - 2, car.Health.Value);
            Seconds(DyingState.FADE_TIME);
            Assert.All(boss.GetComponentsInChildren<Renderer>(), r => Assert.False(r.enabled));
            Assert.Equal(DefeatableState.Defeated, section.Battles[0].State);
        }
    }
}
