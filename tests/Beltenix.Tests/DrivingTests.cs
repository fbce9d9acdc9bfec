using System.Linq;
using BELTENIX;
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
    }
}
