using System.Linq;
using BELTENIX;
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
            RunUntil(() => Host.Status.StateName(hero) == "Idle", 5f, "the hero idle");
            Frames(30);
            RunUntil(() => Host.Status.StateName(hero) == "Idle", 5f, "the hero idle");
            hero.transform.position = new Vector3(-1f, 0f, 0f);
            hero.SetFacingDirection(Vector2.right);
            BossShannon boss;
            using (Engine.BuildScope())
            {
                boss = Object.Instantiate(Host.Enemies.Prefab("BossShannon"), hero.transform.position + new Vector3(4f, 0f), Quaternion.identity).GetComponent<BossShannon>();
                boss.BeamAttackData.Projectile = Host.Projectiles.TurretShot();
                boss.BeamAttackData.DamageType = DamageType.Knockback;
                boss.StartAggressive = true;
                boss.IsBehaviourTreeEnabled = false;
            }
            boss.SetFacingDirection(Vector2.left);
            Frames(1);
            log.Add("boss " + boss.transform.position + " " + Host.Status.StateName(boss));
            log.Add("set " + boss.SetState("Beam"));
            for (int i = 0; i < 40; i++)
            {
                Frames(2);
                var shot = Object.FindObjectsOfType<TurretProjectile>().FirstOrDefault();
                log.Add(Time.time.ToString("0.00") + " boss=" + boss.transform.position.x + Host.Status.StateName(boss) + " hero=" + hero.transform.position + Host.Status.StateName(hero) + hero.Health.Value + hero.IsInvincible + (shot == null ? "" : " shot=" + shot.transform.position + shot.gameObject.activeSelf + shot.GetComponent<Rigidbody2D>().velocity));
            }
            System.IO.File.WriteAllLines("/tmp/pj/probe.txt", log.Concat(LoggedErrors()));
        }
    }
}
