using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Beltenix.Tests
{
    public class ZzProjectilesScratch : GameTest
    {
        [Fact]
        public void Probe()
        {
            var log = new System.Collections.Generic.List<string>();
            var hero = StartGame();
            RunUntil(() => Host.Status.StateName(hero) == "Idle" && hero.transform.position.x > 7f, 5f, "the hero in by the east door");
            hero.transform.position = new Vector3(-1f, 0f, 0f);
            hero.HeroProfile.Inventory[Resources.Load<Item>("Prefabs/Items/Moves/SpiritStrike1").Data] = 1;
            hero.HeroProfile.Inventory[hero.Super.SuperTankItemID] = 2;
            hero.Super.FillTanks(2f);
            Assert.True(hero.Super.TryStart());
            hero.Health.Hurt(6);
            hero.Health.OnChanged += d => log.Add("changed " + d + " " + System.Environment.StackTrace.Split('\n').Skip(2).Take(6).Aggregate((a, b) => a + "|" + b));
            Input.SetButton("3", true); Frames(1); Input.SetButton("3", false);
            SpiritStrikeProjectile spirit = null;
            Enemy grunt = null;
            for (int i = 0; i < 200; i++)
            {
                Frames(2);
                spirit = spirit ?? Object.FindObjectOfType<SpiritStrikeProjectile>();
                if (i == 40) using (Engine.BuildScope()) { grunt = Object.Instantiate(Host.Enemies.Prefab("Grunt"), hero.transform.position + new Vector3(2.5f, 0f), Quaternion.identity).GetComponent<Enemy>(); grunt.IsBehaviourTreeEnabled = false; }
                log.Add(Time.time.ToString("0.00") + " hero=" + Host.Status.StateName(hero) + hero.Health.Value + " super=" + hero.Super.FillAmount + (spirit == null ? "" : " spirit=" + spirit.gameObject.activeSelf + spirit.SpiritMode)
                    + (grunt == null ? "" : " grunt=" + grunt.Health.Value + Host.Status.StateName(grunt)));
            }
            System.IO.File.WriteAllLines("/tmp/pj/probe.txt", log.Concat(LoggedErrors()));
        }
    }
}
