/*
 * Checks projectiles, beams, hazards, gates, the battle totem, the dolly cart, effects and depth
 * sorting by running the game frame by frame. Most tests start a game and set up enemies with
 * their AI off, either through helpers or from the Alley room's own objects. They fire a state or
 * press a virtual button, then wait on health, pools, states or positions. Leaving a room and
 * coming back rebuilds it, which checks what persists. The depth and effect tests build bare
 * objects inside a build scope and check the exact numbers they produce.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Depth;
using BELTENIX.Driving;
using BELTENIX.Hazards;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Steering;
using BELTENIX.World;
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Projectiles, beams, hazards, gates, totem, dolly, effects, depth.</summary>
    public class ProjectilesTests : GameTest
    {
        /// <summary>
        /// Creates a new object at the given position and adds the one component the test needs.
        /// </summary>
        private static T Make<T>(string name, float x = 0f, float y = 0f, float z = 0f) where T : Component
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, y, z);
            return go.AddComponent<T>();
        }

        /// <summary>Through that door until the hero stands idle in the next room.</summary>
        private static void Through(Hero hero, string door, string room)
        {
            // Uses the first door whose node has this name, then waits until the navigator is in
            // the target room and the hero is idle, so that input works again.
            Gameplay.Instance.Navigator.EnterDoor(hero, Object.FindObjectsOfType<Door>().First(d => d.Node.name == door));
            RunUntil(() => Gameplay.Instance.Navigator.CurrentRoom.name == room && Host.Status.StateName(hero) == "Idle", 10f, room);
        }

        /// <summary>From the start into the Alley, where this area's objects stand.</summary>
        private static Hero InAlley()
        {
            var hero = StartGame();
            Through(hero, "Plaza East", "Alley");
            return hero;
        }

        /// <summary>Out of the Alley and back in (the room is built anew).</summary>
        private static void BackIntoAlley(Hero hero)
        {
            Through(hero, "Alley West", "Plaza");
            Through(hero, "Plaza East", "Alley");
        }

        /// <summary>Presses a virtual button for a frame (J punch, K slam, 3 spirit strike), then waits.</summary>
        private static void Press(string button, float wait = 0.5f)
        {
            // Held for exactly one frame so that the press counts once; the wait then lets the
            // attack play out.
            Input.SetButton(button, true);
            Frames(1);
            Input.SetButton(button, false);
            Seconds(wait);
        }

        private static void StandBeside(Hero hero, Component target, float dx = -1f, float dy = -0.5f)
        {
            // Puts the hero dx, dy away from the target and facing it: a negative dx puts him on
            // its left, facing right.
            hero.transform.position = target.transform.position + new Vector3(dx, dy, 0f);
            hero.SetFacingDirection(new Vector2(-dx, 0f));
            Frames(2);
        }

        /// <summary>The hero at (-1, 0) and Shannon dx to his right, AI off: her "Beam" ProjectileAttackState shoots that projectile
        /// (her own seeking shot if none).</summary>
        private static BossShannon Gunner(Hero hero, BaseProjectile projectile = null, float dx = 4f)
        {
            hero.transform.position = new Vector3(-1f, 0f, 0f);
            hero.SetFacingDirection(Vector2.right);
            BossShannon boss;
            // The beam projectile, aggression and disabled AI are set inside the build scope,
            // before the boss runs any frames, so she only acts when a test sets her state.
            using (Engine.BuildScope())
            {
                boss = Object.Instantiate(Host.Enemies.Prefab("BossShannon"), hero.transform.position + new Vector3(dx, 0f), Quaternion.identity).GetComponent<BossShannon>();
                if (projectile != null)
                    boss.BeamAttackData.Projectile = projectile;
                boss.StartAggressive = true;
                boss.IsBehaviourTreeEnabled = false;
            }
            boss.SetFacingDirection(Vector2.left);
            Frames(1);
            return boss;
        }

        /// <summary>
        /// The first live T whose transform the named pool counts as spawned, or null; objects
        /// returned to the pool no longer match.
        /// </summary>
        private static T Shot<T>(string pool) where T : Component
            => Object.FindObjectsOfType<T>().FirstOrDefault(p => PoolManager.Pools[pool].IsSpawned(p.transform));

        // Job 1: shot by a state, a shot flies, hurts, explodes, goes back to its pool; a punch sends one back at its shooter.
        [Fact]
        public void TurretShotHitsExplodesAndIsPunchedBack()
        {
            var hero = StartGame();
            var boss = Gunner(hero);
            int hp = hero.Health.Value;

            Assert.True(boss.SetState("Beam"));
            RunUntil(() => Shot<TurretProjectile>("Projectiles") != null, 1f, "the shot");
            var shot = Shot<TurretProjectile>("Projectiles");
            float x = shot.transform.position.x;
            // Six frames are 0.1 s, so moving more than 0.4 left means flying at over 4 units a
            // second toward the hero.
            Frames(6);
            Assert.True(shot.transform.position.x < x - 0.4f);
            // With entities paused the shot holds its x exactly, and it flies on once resumed.
            PauseStack.Instance.Pause(PauseFlags.Entities);
            x = shot.transform.position.x;
            Frames(6);
            Assert.Equal(x, shot.transform.position.x);
            PauseStack.Instance.Resume();
            RunUntil(() => hero.Health.Value < hp, 1f, "the hero hit");
            RunUntil(() => !shot.gameObject.activeSelf, 0.5f, "the shot back in its pool");

            // Waits out the boss's attack before firing again; she stands 4 right of the hero.
            Seconds(2f);
            hero.SetFacingDirection(Vector2.right);
            hp = hero.Health.Value;
            int bossHp = boss.Health.Value;
            boss.SetState("Beam");
            // The punch is timed for when the shot is within 1.3 of the hero, close enough to
            // reach it.
            RunUntil(() => Shot<TurretProjectile>("Projectiles") != null && Shot<TurretProjectile>("Projectiles").transform.position.x < hero.transform.position.x + 1.3f, 2f, "the second shot near");
            Press("J", 0f);
            RunUntil(() => boss.Health.Value < bossHp, 2f, "the shooter hit by its own shot");
            // The sent-back shot hurts its shooter and leaves the hero's health untouched.
            Assert.Equal(hp, hero.Health.Value);
        }

        // Job 1, other shots: seeking turns onto the target, zig-zag weaves and times out, a turret's bullet is destroyed.
        [Fact]
        public void ShotsSeekZigZagTimeOutAndBulletsGo()
        {
            var hero = StartGame();
            var zigZag = Host.Projectiles.TurretShot(zigZag: true);
            zigZag.TimeOut = 1f;
            var seeker = Gunner(hero);
            // The seeking shooter is moved up by 2 and the zig-zag shooter down by 4, so the two
            // shots fly apart.
            seeker.transform.position += new Vector3(0f, 2f, 0f);
            var weaver = Gunner(hero, zigZag);
            weaver.transform.position += new Vector3(0f, -4f, 0f);
            int hp = hero.Health.Value;

            seeker.SetState("Beam");
            weaver.SetState("Beam");
            RunUntil(() => Shot<TurretProjectile>("Projectiles") != null, 1f, "the shots");
            // Of the two shots, only the zig-zag one has ZigZag set.
            var shot = Object.FindObjectsOfType<TurretProjectile>().Single(p => p.ZigZag);
            var ys = Enumerable.Range(0, 40).Select(_ => { Frames(1); return shot.transform.position.y; }).ToList();
            // Over 40 frames the zig-zag's height spans about one unit, which shows the weave.
            Assert.InRange(ys.Max() - ys.Min(), 0.9f, 1.1f);
            RunUntil(() => hero.Health.Value < hp, 1f, "the hero hit by the seeking shot");
            // Its TimeOut of 1 s sends it back to its pool even without a hit.
            RunUntil(() => !shot.gameObject.activeSelf, 1f, "the zig-zag shot timed out");

            // A turret built around a plain bullet is placed 3 right of and 0.8 above the hero.
            // The bullet isn't pooled, so it is destroyed after the hit.
            Object.Instantiate(Host.Projectiles.Turret(Host.Projectiles.Bullet()).gameObject, hero.transform.position + new Vector3(3f, 0.8f), Quaternion.identity);
            hp = hero.Health.Value;
            Seconds(1f);
            RunUntil(() => hero.Health.Value < hp, 1.5f, "the hero hit by a bullet");
            RunUntil(() => Object.FindObjectOfType<SimpleProjectile>() == null, 0.5f, "the bullet destroyed");
        }

        // Job 2: a beam's damage ticks from the first tick, its width ramps, the stop effect shows at the end.
        [Fact]
        public void BeamTicksRampsAndStops()
        {
            var hero = StartGame();
            var boss = Gunner(hero, Host.Projectiles.Beam(), 3f);
            int hp = hero.Health.Value;

            boss.SetState("Beam");
            RunUntil(() => Shot<DamageBeam>("HeroProjectiles") != null, 1f, "the beam");
            var beam = Shot<DamageBeam>("HeroProjectiles");
            var effect = beam.GetComponentInChildren<BELTENIX.Effects.BeamEffect>();
            Frames(1);
            // Damage lands on the very first frame, while the width has only started ramping from
            // 0.
            Assert.True(hero.Health.Value < hp && effect.Width > 0f && effect.Width < 0.2f);
            Seconds(0.5f);
            // After 0.5 s the ramp has reached the final width.
            Assert.Equal(beam.FinalBeamWidth, effect.Width);
            RunUntil(() => !beam.gameObject.activeSelf, 1f, "the beam's end");
            Assert.True(effect.Width < 0.1f);
            // Exactly one stop effect exists at the end, and it sits at the beam effect's x to
            // three decimals.
            var stop = Object.FindObjectsOfType<Transform>().Single(t => t.name.StartsWith("PowerFistStop"));
            Assert.Equal(effect.transform.position.x, stop.position.x, 3);
        }

        /// <summary>An enemy of that kind standing there, its AI off.</summary>
        private static Enemy Idler(string kind, Vector3 at)
        {
            Enemy enemy;
            using (Engine.BuildScope())
            {
                // AI is disabled inside the build scope so the enemy never attacks or moves on its
                // own.
                enemy = Object.Instantiate(Host.Enemies.Prefab(kind), at, Quaternion.identity).GetComponent<Enemy>();
                enemy.IsBehaviourTreeEnabled = false;
            }
            return enemy;
        }

        // Job 3: the spirit circles the hero, attacks hurtable enemies, then heals and fills super by its hits and despawns.
        [Fact]
        public void SpiritStrikeCirclesAttacksAndRewards()
        {
            var hero = StartGame();
            hero.transform.position = new Vector3(-1f, 0f, 0f);
            // Granting the move item unlocks key 3, and two full super tanks let the super start.
            hero.HeroProfile.Inventory[Resources.Load<Item>("Prefabs/Items/Moves/SpiritStrike1").Data] = 1;
            hero.HeroProfile.Inventory[hero.Super.SuperTankItemID] = 2;
            hero.Super.FillTanks(2f);
            Assert.True(hero.Super.TryStart());
            // The hero is hurt by 6 first so that the spirit's healing has room to show.
            hero.Health.Hurt(6);
            int hp = hero.Health.Value;

            Press("3", 0f);
            RunUntil(() => Shot<SpiritStrikeProjectile>("HeroProjectiles") != null, 1f, "the spirit");
            var spirit = Shot<SpiritStrikeProjectile>("HeroProjectiles");
            RunUntil(() => spirit.SpiritMode == SpiritStrikeProjectile.Mode.Circling, 2f, "circling");
            Frames(10);
            // After ten frames of circling, the spirit's distance to the hero in XY equals
            // CircleRadius to two decimals.
            Assert.Equal(spirit.CircleRadius, (spirit.transform.position - hero.transform.position).XY().magnitude, 2);
            var before = spirit.transform.position;
            Frames(1);
            // One frame's step equals MaxSpeed over 60 frames a second, so it moves at full
            // steering speed.
            Assert.Equal(spirit.GetComponent<SteeringAgent>().MaxSpeed / 60f, (spirit.transform.position - before).XY().magnitude, 2);

            // A grunt 2.5 right of the hero is an enemy that can be hurt, which switches the
            // spirit to attacking.
            var grunt = Idler("Grunt", hero.transform.position + new Vector3(2.5f, 0f));
            RunUntil(() => spirit.SpiritMode == SpiritStrikeProjectile.Mode.Attacking, 0.5f, "attacking");
            RunUntil(() => grunt.Health.Value < grunt.Health.MaxValue, 2f, "the grunt struck");
            float fill = 0f;
            // Records the super fill on every frame while the spirit is alive, so fill holds its
            // last value before the despawn.
            RunUntil(() => { if (!spirit.gameObject.activeSelf) return true; fill = hero.Super.FillAmount; return false; }, 6f, "the spirit gone");
            int healed = hero.Health.Value - hp;
            Assert.InRange(healed, 1, spirit.MaxHits);
            // The despawn heals one point per hit and adds SuperPerHit per hit to the fill
            // recorded just before it.
            Assert.Equal(fill + healed * spirit.SuperPerHit, hero.Super.FillAmount, 2);
        }

        // Job 7: a hit on the battle totem starts its battle; the battle defeated, the totem gives its reward.
        [Fact]
        public void BattleTotemStartsItsBattleAndRewards()
        {
            var hero = StartGame();
            hero.transform.position = new Vector3(-1f, 0f, 0f);
            hero.SetFacingDirection(Vector2.right);
            var item = Resources.Load<Item>("Prefabs/Items/WorldObjects/Docks/BattleTotem");
            var reward = Engine.NewPrefab("TotemReward");
            reward.AddComponent<SpriteRenderer>();
            Battle battle;
            BattleTotem totem;
            using (Engine.BuildScope())
            {
                battle = new GameObject("TotemBattle").AddComponent<Battle>();
                battle.AutoStart = false;
                // AutoStart off leaves the battle waiting for the totem. The single group and
                // combatant spawn one grunt at the spawner.
                battle.CompletionWeight = -1;
                battle.BattleGroups.Add(new Battle.BattleGroup { Name = "Thugs", MaxAlive = 1, TokenCount = 1 });
                battle.Combatants.Add(new Battle.Combatant { Prefab = Host.Enemies.Prefab("Grunt") });
                Make<Spawner>("Spawner", 4f, 1f);
                var go = new GameObject("Totem", typeof(BoxCollider2D));
                go.transform.position = new Vector3(0.5f, 0.5f);
                // The Persistable node is the totem's item; the hero's inventory of that item
                // records whether it was used.
                go.AddComponent<Persistable>().Node = item;
                // The deactivating clip's events spawn the reward at 0.3 s and switch off world
                // collision at 0.4 s; the other states are plain 1 s loops.
                var deactivating = Host.Projectiles.Clip("Deactivating", 0.5f, false, (0.3f, "SpawnReward"), (0.4f, "DisableWorldCollision"));
                var clips = new[] { "Inactive", "Activating", "Defeated", "Disabled" }.Select(n => Host.Projectiles.Clip(n, 1f, true)).Append(deactivating).ToArray();
                totem = go.AddComponent<BattleTotem>();
                totem.Animator = Host.Projectiles.Animate(new GameObject("Sprite"), clips);
                totem.Animator.transform.SetParent(go.transform, false);
                totem.Battle = battle;
                totem.WorldCollider = go.GetComponent<Collider2D>();
                totem.Rewards.Add(reward);
            }
            Frames(2);
            Assert.True(totem.Animator.GetCurrentAnimatorStateInfo(0).IsName("Inactive"));

            // The hero at (−1, 0) faces right, so the punch hits the totem's collider at (0.5,
            // 0.5) and activates the battle.
            Press("J");
            Assert.Equal(DefeatableState.Activated, battle.State);
            Assert.True(totem.Animator.GetCurrentAnimatorStateInfo(0).IsName("Activating"));
            RunUntil(() => Object.FindObjectOfType<Enemy>() != null, 1f, "the battle's enemy");
            Object.FindObjectOfType<Enemy>().Kill(hero.gameObject, DamageType.None, ImpactSound.None, Hero.AttackType.Punch);
            RunUntil(() => battle.State == DefeatableState.Defeated, 2f, "the battle won");
            // Defeat starts the totem's cutscene, which pauses the world until it has played out.
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.World));
            RunUntil(() => !PauseStack.Instance.IsPaused(PauseFlags.World), 8f, "the totem's cutscene over");
            Assert.Equal(1, hero.HeroProfile.Inventory[item.Data]);
            // Exactly one reward instance was spawned.
            Assert.Single(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("TotemReward"));
            Assert.False(totem.WorldCollider.enabled);
        }

        // Job 10: the dolly wakes near the hero, follows, drops when he is hurt, goes through doors, delivers on arrival.
        [Fact]
        public void DollyCartFollowsDropsTravelsAndDelivers()
        {
            var hero = StartGame();
            // Quest01 is started before entering the Alley so that the cart there takes part in
            // it.
            Gameplay.Instance.Quests.StartQuest(Resources.Load<Quest>("Prefabs/Items/Quests/Quest01"));
            Through(hero, "Plaza East", "Alley");
            var dolly = Object.FindObjectOfType<FollowHeroPlatform>();
            Assert.Equal(FollowHeroPlatform.State.Waiting, dolly.CurrentState);

            StandBeside(hero, dolly, 1f, 0f);
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Following, 1f, "following");
            // Raising the hero by 2.5 makes the cart follow; a second later it is 1.5 to 2.5 away.
            hero.transform.position += new Vector3(0f, 2.5f, 0f);
            Seconds(1f);
            Assert.InRange((hero.transform.position - dolly.transform.position).XY().magnitude, 1.5f, 2.5f);

            // Standing on the damage-over-time hazard hurts the hero at once, which puts the
            // following cart into Transition.
            StandBeside(hero, Object.FindObjectOfType<DamageOverTime>(), 0f, 0f);
            Assert.Equal(FollowHeroPlatform.State.Transition, dolly.CurrentState);
            StandBeside(hero, dolly, 1f, 0f);
            Seconds(1f);
            // Right after the drop the cart isn't following yet; it has to wake again.
            Assert.NotEqual(FollowHeroPlatform.State.Following, dolly.CurrentState);
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Following, 2f, "following again");

            Through(hero, "Alley West", "Plaza");
            // After the doors the cart is active in the Plaza, within 2.5 of the hero.
            Assert.True(dolly.gameObject.activeInHierarchy);
            Assert.InRange((hero.transform.position - dolly.transform.position).XY().magnitude, 0f, 2.5f);

            // Sends the cart to (3, 0); arriving there delivers, with its sound.
            dolly.ArriveAt(new Vector2(3f, 0f));
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Arrived, 5f, "delivered");
            Assert.True(AkSoundEngine.WasPosted("Quest_Cart_Delivered"));
        }

        // Job 10: a hit while the dolly rises drops it for good; a hit just before a door leaves it to be woken on return.
        [Fact]
        public void DollyCartHurtMidRiseOrBeforeADoorFallsAndWakesAgain()
        {
            var hero = StartGame();
            Gameplay.Instance.Quests.StartQuest(Resources.Load<Quest>("Prefabs/Items/Quests/Quest01"));
            Through(hero, "Plaza East", "Alley");
            var dolly = Object.FindObjectOfType<FollowHeroPlatform>();
            StandBeside(hero, dolly, 1f, 0f);
            // The hero wakes the cart, then steps to 3 away and is hurt, so it drops while still
            // rising and settles back to Waiting.
            StandBeside(hero, dolly, 3f, 0f);
            hero.Health.Hurt(1);
            Seconds(1f);
            Assert.Equal(FollowHeroPlatform.State.Transition, dolly.CurrentState);
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Waiting, 1f, "down");

            StandBeside(hero, dolly, 1f, 0f);
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Following, 1f, "following");
            // This hit comes just before the doors; back in the rebuilt Alley the cart can be
            // woken again by standing beside it.
            hero.Health.Hurt(1);
            Through(hero, "Alley West", "Plaza");
            Through(hero, "Plaza East", "Alley");
            Seconds(1f);
            StandBeside(hero, dolly, 1f, 0f);
            RunUntil(() => dolly.CurrentState == FollowHeroPlatform.State.Following, 1f, "woken on return");
        }

        // Job 5: a gate with no Persistable starts full; with no ShakeTarget it shakes nothing and logs no error.
        [Fact]
        public void ChargeGateWithoutPersistableOrShakeTargetStartsFull()
        {
            // A bare gate with no Persistable and no ShakeTarget.
            var gate = Make<ChargeGate>("Gate");
            Frames(2);
            Assert.True(gate.IsFull);
            Assert.Empty(LoggedErrors());
        }

        // Job 5: hits charge the gate, it drains after ResetTime, a full gate is kept and tells the quest; its bar follows.
        [Fact]
        public void ChargeGateChargesDrainsAndIsKept()
        {
            var hero = InAlley();
            var gate = Object.FindObjectOfType<ChargeGate>();
            var bar = gate.GetComponentInChildren<ChargeGateBar>().transform;
            int notices = 0;
            // Counts only the quest events whose type is FillCharge.
            Gameplay.Instance.Quests.OnProgress += (s, e) => notices += e.QuestType == QuestEventType.FillCharge ? 1 : 0;
            StandBeside(hero, gate);

            Press("J");
            Press("J");
            Assert.Equal(2, gate.Hits);
            // The bar's y scale is 55 times the hits over five, since five hits fill the gate: two
            // hits give 22.
            Assert.Equal(55f * 2 / 5, bar.localScale.y, 2);
            // After ResetTime with no hits the gate drains to zero and so does its bar.
            Seconds(3f);
            Assert.Equal(0, gate.Hits);
            Assert.Equal(0f, bar.localScale.y, 2);

            for (int i = 0; i < 5; i++) Press("J");
            Assert.True(gate.IsFull);
            // Filling sends one FillCharge notice, and a full gate doesn't drain.
            Assert.Equal(1, notices);
            Seconds(4f);
            Assert.True(gate.IsFull);

            BackIntoAlley(hero);
            // Being full persists, so the rebuilt gate starts full.
            Assert.True(Object.FindObjectOfType<ChargeGate>().IsFull);
        }

        // Job 6: only a slam opens the slam gate, once, and that is kept.
        [Fact]
        public void SlamGateOpensToASlamOnceAndStaysOpen()
        {
            var hero = InAlley();
            var gate = Object.FindObjectOfType<SlamGate>();
            var item = Resources.Load<Item>(Host.Projectiles.SlamGateItem).Data;
            int notices = 0;
            Gameplay.Instance.Quests.OnProgress += (s, e) => notices += e.QuestType == QuestEventType.SlamGate ? 1 : 0;
            StandBeside(hero, gate);

            // A punch leaves the gate up; only the K slam lowers it.
            Press("J");
            Assert.True(gate.UpState.activeSelf);
            Press("K", 1f);
            Assert.False(gate.UpState.activeSelf);
            Assert.True(gate.DownState.activeSelf);
            // A second slam on the open gate sends no second notice, and the inventory still holds
            // one gate item.
            Press("K", 1f);
            Assert.Equal(1, notices);
            Assert.Equal(1, hero.HeroProfile.Inventory[item]);

            BackIntoAlley(hero);
            // Being open persists, so the rebuilt gate is down.
            Assert.True(Object.FindObjectOfType<SlamGate>().DownState.activeSelf);
        }

        // Job 4: the landmine wakes on aggro, explodes, leaves a hole, is gone.
        [Fact]
        public void LandmineWakesExplodesAndLeavesAHole()
        {
            var hero = InAlley();
            var mine = Object.FindObjectOfType<Landmine>();
            int hp = hero.Health.Value, removed = 0;
            // Counts Destroy events sent by this mine only.
            Gameplay.Instance.Quests.OnProgress += (s, e) => removed += e.QuestType == QuestEventType.Destroy && (Object)s == mine ? 1 : 0;
            // Without aggro the mine stays idle and harms no one.
            Seconds(1f);
            Assert.Equal(hp, hero.Health.Value);

            StandBeside(hero, mine, 1.5f, 0f);
            // A brute next to the mine triggers it; the explosion removes the mine.
            var brute = Idler("Brute", mine.transform.position + new Vector3(0.5f, 0f));
            RunUntil(() => removed == 1, 3f, "the mine exploded and removed");
            Assert.Equal(hp - 2, hero.Health.Value);
            // The explosion does 2 to the hero and 2 times the enemy damage multiplier to the
            // brute.
            Assert.Equal(brute.Health.MaxValue - 2 * Enemy.ENEMY_DAMAGE_MULTIPLIER, brute.Health.Value);
            Assert.Single(Object.FindObjectsOfType<SpriteRenderer>(), r => r.name.StartsWith("Hole"));
            // The mine's destruction doesn't count as a destroyed car tile.
            Assert.Equal(0, hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.TilesDestroyedCar]);
        }

        // Job 8: hazards deal damage over time and over distance, and slow (the speed restored on leaving).
        [Fact]
        public void HazardsHurtAndSlow()
        {
            var hero = InAlley();
            var agent = hero.GetComponent<SteeringAgent>();
            float speed = agent.MaxSpeed;
            int hp = hero.Health.Value;

            StandBeside(hero, Object.FindObjectOfType<DamageOverTime>(), 0f, 0f);
            // Entering the hazard costs 1 at once, and then 1 more each second: 2.05 s later the
            // hero has lost 3 in all.
            Assert.Equal(hp - 1, hero.Health.Value);
            Seconds(2.05f);
            Assert.Equal(hp - 3, hero.Health.Value);

            var mud = Object.FindObjectOfType<Slow>();
            StandBeside(hero, mud, 0f, 0f);
            // Standing in the mud scales MaxSpeed by SlowRate; moving 2 up out of it restores the
            // speed exactly.
            Assert.Equal(speed * mud.SlowRate, agent.MaxSpeed);
            StandBeside(hero, mud, 0f, 2f);
            Assert.Equal(speed, agent.MaxSpeed);
            Seconds(1f);

            var glass = Object.FindObjectOfType<DamageOverDistance>();
            StandBeside(hero, glass, -0.6f, 0f);
            // Entering the glass costs 1, bringing the total loss to 4.
            Assert.Equal(hp - 4, hero.Health.Value);
            Seconds(1f);
            // Ten steps of 0.11 walk 1.1 units across the glass, which costs one more point.
            for (int i = 0; i < 10; i++)
            {
                hero.transform.position += new Vector3(0.11f, 0f, 0f);
                Frames(1);
            }
            Assert.Equal(hp - 5, hero.Health.Value);
        }

        // Job 9: registered objects get their z from their y within the band; the skewer places its target.
        [Fact]
        public void DepthFollowsYAndSkewerPlacesTarget()
        {
            DepthInfo low, high, mid;
            Transform target;
            using (Engine.BuildScope())
            {
                // The sorter is built first so that the depth infos made after it register with
                // it.
                Make<DepthSorter>("DepthSorter");
                low = Make<DepthInfo>("Low", 10f, 0f);
                high = Make<DepthInfo>("High", 0f, 10f);
                mid = Make<DepthInfo>("Mid", 3f, 5f);
                var skewer = Make<DepthSkewer>("Skewer", 5f);
                target = skewer.Target = new GameObject("Wall").transform;
                skewer.TopLeft = high;
                skewer.BottomRight = low;
            }
            Frames(2);

            // The registered objects' y range, 0 to 10, maps linearly onto z from 40.01 to 59.99,
            // so the mid object at y 5 gets 50.
            Assert.Equal(40.01f, low.transform.position.z, 3);
            Assert.Equal(59.99f, high.transform.position.z, 3);
            Assert.Equal(50f, mid.transform.position.z, 3);
            // The skewer places its target at the corners' mean z, 50.
            Assert.Equal(50f, target.position.z, 3);
            // The corners are 10 apart in x and 19.98 apart in z, so the x scale is √(10² +
            // 19.98²)/10.
            Assert.Equal(Mathf.Sqrt(1f + 1.998f * 1.998f), target.localScale.x, 2);

            // Raising mid to y 20 widens the y range to 0 to 20: mid goes to the top z, and high
            // at y 10 lands halfway, at 50.
            mid.transform.position = new Vector3(3f, 20f, mid.transform.position.z);
            Frames(1);
            Assert.Equal(59.99f, mid.transform.position.z, 3);
            Assert.Equal(40.01f + 19.98f * 10f / 20f, high.transform.position.z, 3);
        }

        // Job 9: the skewer turns its target by the corners' offset in Z, whatever their heights.
        [Fact]
        public void SkewerTurnsByTheCornersZ()
        {
            var skewer = Make<DepthSkewer>("Skewer");
            skewer.Target = new GameObject("Wall").transform;
            skewer.TopLeft = Make<DepthInfo>("TopLeft");
            skewer.BottomRight = Make<DepthInfo>("BottomRight", 1f, 0f, 1f);
            Frames(1);
            // The yaw follows only the x and z offset between the corners: z +1 over x +1 gives
            // 315°, and z −1 gives 45°, whatever the change in y.
            Assert.Equal(315f, skewer.Target.eulerAngles.y, 2);
            skewer.BottomRight.transform.position = new Vector3(1f, 1f, -1f);
            Frames(1);
            Assert.Equal(45f, skewer.Target.eulerAngles.y, 2);
        }

        // DepthSorter.Start places Back and Front once, outside the middle band, scaled by the middle objects' z range.
        [Fact]
        public void DepthSorterPlacesBackAndFrontOnce()
        {
            Transform back, front, child;
            using (Engine.BuildScope())
            {
                Make<DepthSorter>("DepthSorter");
                Make<DepthInfo>("Near", 0f, 0f, 45f);
                Make<DepthInfo>("Far", 0f, 1f, 55f);
                var info = Make<DepthInfo>("Back", 0f, 0f, 77.5f);
                info.Layer = DepthInfo.DepthLayer.Back;
                back = info.transform;
                info = Make<DepthInfo>("Front", 0f, 0f, 22.5f);
                info.Layer = DepthInfo.DepthLayer.Front;
                front = info.transform;
                child = new GameObject("Child").transform;
                child.SetParent(front, false);
                Make<DepthInfo>("Low", 0f, 2f, 30f);
            }
            Frames(1);

            // The middle objects span z 30 to 55. Back's 77.5 lies halfway from 55 to 100, so it
            // goes halfway into the band 60.01 to 99.99.
            Assert.Equal(Mathf.Lerp(60.01f, 99.99f, 0.5f), back.position.z, 3);
            // Front's 22.5 is three quarters of the way from 0 to 30, so it goes three quarters
            // into the band 0.01 to 39.99.
            Assert.Equal(Mathf.Lerp(0.01f, 39.99f, 0.75f), front.position.z, 3);
            // The child keeps its world z of 22.5 while its parent moves.
            Assert.Equal(22.5f, child.position.z, 3);
            // Back and Front lose their DepthInfo after placement, so they are placed only once.
            Assert.True(back.GetComponent<DepthInfo>() == null && front.GetComponent<DepthInfo>() == null);
        }

        // Job 11: the explosions overlay, blink-out and fade-out, drift, scrolling backgrounds, FollowRoad falling back.
        [Fact]
        public void EffectsPlayOut()
        {
            var clip = new AnimationClip { name = "Explode", length = 0.3f };
            ExplosionsOverlay overlay;
            SpriteRenderer blink, fade;
            Rigidbody2D drifting;
            Transform tile;
            FollowRoad road;
            using (Engine.BuildScope())
            {
                overlay = Make<ExplosionsOverlay>("Overlay");
                overlay.Explosion = Host.Projectiles.Animate(Engine.NewPrefab("Explosion"), clip);
                overlay.ExplosionClip = clip;
                overlay.Duration = 1f;
                overlay.Count = 10;
                blink = Make<BlinkOut>("Coin").gameObject.AddComponent<SpriteRenderer>();
                fade = Make<FadeOut>("Heart").gameObject.AddComponent<SpriteRenderer>();
                drifting = Make<CircleCollider2D>("Feather").gameObject.AddComponent<Drift>().GetComponent<Rigidbody2D>();
                Make<DrivingTarget>("DrivingTarget");
                var background = Make<ScrollingDrivingBackground>("Background");
                background.Extents = new Vector3(10f, 1f, 1f);
                background.BaseSpeed = -4f;
                tile = new GameObject("Tile").transform;
                tile.SetParent(background.transform, false);
                road = Make<FollowRoad>("Crater", 3f);
            }
            // Begin starts the overlay's explosions, and FallBack starts the crater moving back
            // along the road.
            overlay.Begin();
            road.FallBack();
            Seconds(0.5f);
            // Halfway through the 1 s overlay, between two and five explosions are alive at once.
            Assert.InRange(overlay.GetComponentsInChildren<Animator>().Length, 2, 5);
            Assert.True(drifting.velocity != Vector2.zero);
            // After 0.5 s the crater has moved from 3 back by 5, that is 10 units a second.
            Assert.Equal(3f - 10f * 0.5f, road.transform.position.x, 2);
            DrivingTarget.Instance.ScrollSpeed = 15f;
            float before = tile.localPosition.x;
            Frames(1);
            // At a scroll speed of 15 the tile moves left by 6 units a second, a sixth of a unit a
            // frame... that is 6/60 each frame.
            Assert.Equal(before - 6f / 60f, tile.localPosition.x, 3);

            Seconds(2f);
            Assert.False(overlay.enabled);
            Assert.Empty(overlay.GetComponentsInChildren<Animator>());
            // The tile wraps so that it stays within half the background's 10-unit extent.
            Assert.InRange(tile.localPosition.x, -5f, 5f);
            Seconds(3f);
            // Twenty frames of blinking show the coin both on and off.
            var shown = Enumerable.Range(0, 20).Select(_ => { Frames(1); return blink.enabled; }).ToList();
            Assert.Contains(true, shown);
            Assert.Contains(false, shown);
            Seconds(1.5f);
            // The blinking coin has been destroyed, while the heart is still fading; a second
            // later it is gone too.
            Assert.True(blink == null && fade != null && fade.color.a < 1f);
            Seconds(1f);
            Assert.True(fade == null);
        }
    }
}
