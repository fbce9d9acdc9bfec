/*
 * Drives whole-game combat scenarios against the real hero and asserts the resulting health,
 * states, animation clips, sounds, statistics and pool bookkeeping. Each test first calls Start,
 * which stores the hero in a field that Press, HeroIdle and Hit all read, so Start must run before
 * those helpers. Enemies come from Spawn with their behaviour tree off, and the tests then drive
 * them with SetState the way their AI would. Waiting is done through RunUntil, Frames and Seconds
 * from the base class, or through Until at a fixed 30 frames a second; every wait fails the test
 * with its message if the condition is not met in time.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Items.Drops;
using BELTENIX.Saves;
using BELTENIX.Steering;
using Host;
using PathologicalGames;
using UnityEngine;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Enemies against the real hero, in the start room, spawned as the battles spawn them.</summary>
    public class CombatTests : GameTest
    {
        /// <summary>
        /// Set by Start and read by the instance helpers; it stays null until Start has run.
        /// </summary>
        private Hero hero;

        /// <summary>The game started, the hero in from the door, then put in a clear strip of the start room (y 3) facing right.</summary>
        private Hero Start()
        {
            hero = StartGame();
            // Waits until the hero has entered from the door and settled into Idle, so the moves
            // below are not overridden by the entrance.
            RunUntil(() => Is(hero, "Idle"), 1f, "hero in");
            // Only x and y are changed; z is kept so the hero's depth ordering stays as it was.
            hero.transform.position = new Vector3(0f, 3f, hero.transform.position.z);
            hero.SetFacingDirection(Vector2.right);
            return hero;
        }

        /// <summary>
        /// An enemy from the room's "Enemies" pool, as a battle spawns it, x units in front of the hero, facing him; its AI
        /// off (the tests command its states as the AI would).
        /// </summary>
        private static Enemy Spawn(string kind, float x)
        {
            // Spawn is static, so it reads the hero from Gameplay.Instance instead of the field;
            // the result is the same once Start has run.
            var hero = Gameplay.Instance.Hero;
            var at = hero.transform.position + new Vector3(x, 0f, 0f);
            // Taking the enemy from the shared pool lets a test check that a dead enemy is
            // despawned back into that pool rather than destroyed.
            var e = PoolManager.Pools[Enemies.PoolName].Spawn(Enemies.Prefab(kind), at, Quaternion.identity).GetComponent<Enemy>();
            e.Setup(Enemies.PoolName);
            e.StartAggressive = true;
            // The behaviour tree is off so that only SetState calls from the test change the
            // enemy's state.
            e.IsBehaviourTreeEnabled = false;
            // Faces the enemy toward the hero, so a negative x gives an enemy behind the hero that
            // still faces him.
            e.LookAt(hero.transform.position);
            // Lets one frame pass before the caller starts asserting on or commanding the new
            // enemy.
            Frames(1);
            return e;
        }

        /// <summary>
        /// Compares instances, not types, so it is true only while the entity is in the exact state
        /// object registered under that key; subclass states such as DyingState are checked with
        /// IsType or is instead.
        /// </summary>
        private static bool Is(Entity e, string key) => ReferenceEquals(e.State, e.StatesByKey[key]);

        /// <summary>
        /// Returns the name of the first clip playing on layer 0, or null when no clip is playing.
        /// </summary>
        private static string Clip(Entity e) => e.Animator.GetCurrentAnimatorClipInfo(0).Select(c => c.clip.name).FirstOrDefault();

        /// <summary>Presses the hero's button (J punch, K slam, L kick, I throw) and waits until the hero is idle again.</summary>
        private void Press(string button)
        {
            Input.SetButton(button, true);
            Frames(1);
            Input.SetButton(button, false);
            // Waiting first for the hero to leave Idle matters: without it, the next wait could
            // succeed at once, before the attack has even started.
            RunUntil(() => !Is(hero, "Idle"), 0.5f, "hero attacking with " + button);
            RunUntil(() => Is(hero, "Idle"), 3f, "hero idle after " + button);
        }

        [Fact]
        public void HeroHitsHurtFlinchKnockBackAndKnockDownAnEnemy()
        {
            Start();
            var grunt = Spawn("Grunt", 1f);
            Input.SetButton("J", true);
            // The button stays held until the enemy shows the Flinch clip, so the test does not
            // depend on how many frames the input takes to register.
            RunUntil(() => Clip(grunt) == "Flinch", 1f, "flinch");
            Input.SetButton("J", false);
            // The hero starts at 12 health in these tests (see the range test), so this checks the
            // grunt's value after the punch.
            Assert.Equal(10, grunt.Health.Value);
            RunUntil(() => Is(grunt, "Idle") && Is(hero, "Idle"), 2f, "idle again");

            Press("K");
            // The slam takes 3 more: 10 becomes 7, and the grunt is knocked down instead of
            // flinching.
            Assert.Equal(7, grunt.Health.Value);
            Assert.True(Is(grunt, "KnockedDown"));
            RunUntil(() => Clip(grunt) == "GetUp", 2f, "getting up");
            RunUntil(() => Is(grunt, "Idle"), 1f, "up again");

            grunt.Invincible = true;
            Press("J");
            // While Invincible is set, the punch leaves health at 7.
            Assert.Equal(7, grunt.Health.Value);
            grunt.Invincible = false;

            float x = grunt.transform.position.x;
            Press("L");
            // The kick also takes 3 (7 to 4) and has to push the grunt more than 0.3 units to the
            // right, away from the hero.
            Assert.Equal(4, grunt.Health.Value);
            Assert.True(grunt.transform.position.x > x + 0.3f, "knocked back");
        }

        [Fact]
        public void KilledEnemyDiesDropsLootCountsTheKillAndGoesBackToItsPool()
        {
            Start();
            var grunt = Spawn("Grunt", 1f);
            int deaths = 0;
            ((ISpawnable)grunt).OnDeath += () => deaths++;
            var statistics = hero.HeroProfile.Statistics;
            int kills = statistics[Statistic.AgilesDefeated];
            // Sets the counter of the first drop table row to 1 before the kill; the test then
            // expects a clone of one of that row's prefabs in the scene.
            SaveSystem.Instance.CurrentSaveProfile.DropManager.GetCounter(DropTable.Instance.Rows[0]).Counter = 1;
            // Set to 2 so a single punch press is enough to kill.
            grunt.Health.Set(2);

            Press("J");
            Assert.True(grunt.IsDead());
            Assert.IsType<DyingState>(grunt.State);
            Assert.Equal("Death", Clip(grunt));
            Assert.Equal(kills + 1, statistics[Statistic.AgilesDefeated]);
            Assert.True(AkSoundEngine.WasPosted("KO_Taunt", hero.gameObject));
            var loot = DropTable.Instance.Rows[0].Cells.SelectMany(c => c.Prefabs).Select(p => p.name + "(Clone)");
            Assert.Contains(Object.FindObjectsOfType<Transform>(), t => loot.Contains(t.name));
            Assert.False(grunt.WorldCollider.enabled);
            // OnDeath has not fired yet at the moment of death; it fires later, when the dying
            // state removes the enemy.
            Assert.Equal(0, deaths);

            RunUntil(() => deaths == 1, 1f, "OnDeath at removal");
            var pool = PoolManager.Pools[Enemies.PoolName];
            // Even after OnDeath the grunt is still counted as spawned; only after DESTROY_DELAY
            // more seconds is it despawned.
            Assert.True(pool.IsSpawned(grunt.transform));
            Engine.Run(Entity.DESTROY_DELAY, 0.05f);
            Assert.False(pool.IsSpawned(grunt.transform));
            Assert.False(grunt.gameObject.activeSelf);
            // Unity's == reports destroyed objects as null, so this shows the grunt was despawned
            // and deactivated but not destroyed.
            Assert.True(grunt != null);
        }

        /// <summary>Has the enemy start an attack by its key, as its AI would, and waits until it is idle again.</summary>
        private static void Attack(Enemy enemy, string key, float seconds = 3f)
        {
            // SetState returns false when the state cannot be entered, and the key is used as the
            // failure message.
            Assert.True(enemy.SetState(key), key);
            RunUntil(() => Is(enemy, "Idle"), seconds, key + " done");
        }

        private void HeroIdle() => RunUntil(() => Is(hero, "Idle"), 3f, "hero idle");

        [Fact]
        public void EnemyAttacksHurtTheHeroInRangeOnly()
        {
            Start();
            // At -3 the grunt stands behind the hero, out of reach, and its punch must leave the
            // hero at 12.
            var far = Spawn("Grunt", -3f);
            var near = Spawn("Grunt", 1f);
            Attack(far, "Punch");
            Assert.Equal(12, hero.Health.Value);
            Attack(near, "Punch");
            // The near grunt's punch takes exactly 1, and the far grunt's health shows it was hit
            // by nothing.
            Assert.Equal(11, hero.Health.Value);
            Assert.Equal(12, far.Health.Value);
            HeroIdle();

            // Her shot hurts the first one it meets: the near grunt steps out of its way.
            near.transform.position += new Vector3(0f, 3f, 0f);
            var shannon = Spawn("BossShannon", 5f);
            Attack(shannon, "Beam");
            // Only a range is asserted for the beam, from 11 down to somewhere between 1 and 9.
            Assert.InRange(hero.Health.Value, 1, 9);
        }

        [Fact]
        public void JumpAndDashAttacksReachTheHero()
        {
            Start();
            var brute = Spawn("Brute", 3f);
            Attack(brute, "Slam");
            // Precision 1 compares the two x values rounded to one decimal place, so the brute
            // must land on the hero's x.
            Assert.Equal(hero.transform.position.x, brute.transform.position.x, 1);
            Assert.Equal(10, hero.Health.Value);
            Assert.True(Is(hero, "KnockedDown"));
            HeroIdle();
            var rider = Spawn("Rider", -4f);
            Attack(rider, "Roll");
            // The slam took 2 (12 to 10) and the roll takes 2 more; the rider, which started 4
            // units behind, must end up within 2 units of the hero's x.
            Assert.Equal(8, hero.Health.Value);
            Assert.True(rider.transform.position.x > hero.transform.position.x - 2f, "rolled up to the hero");
        }

        [Fact]
        public void HeroThrowsAThrowableEnemyIntoAnotherAndANonThrowableRefuses()
        {
            Start();
            var thrown = Spawn("Grunt", 1f);
            var other = Spawn("Grunt", -2f);
            Input.SetButton("I", true);
            // Compares exact types, so only GrabbedState itself counts, not a subclass.
            RunUntil(() => thrown.State.GetType() == typeof(GrabbedState), 1f, "grabbed");
            Input.SetButton("I", false);
            RunUntil(() => thrown.State is ThrownState, 1f, "thrown");
            // Checked in mid-flight: the shadow height must never go below zero while the grunt is
            // airborne.
            Assert.True(thrown.GetComponentInChildren<ShadowController>().ShadowHeight >= 0f);
            RunUntil(() => !(thrown.State is ThrownState), 1f, "landed");
            Assert.True(Is(thrown, "KnockedDown"));
            Assert.Equal("ThrowKnockedDown", Clip(thrown));
            // Thrown from x +1 to beyond -3, which carries it through the other grunt standing at
            // -2.
            Assert.True(thrown.transform.position.x < -3f);
            Assert.Equal(8, thrown.Health.Value);
            Assert.True(Is(other, "KnockedDown"), "hit in the air");
            // Each grunt loses 4 (12 to 8): the thrown one on landing and the other when hit in
            // the air.
            Assert.Equal(8, other.Health.Value);
            HeroIdle();

            var brute = Spawn("Brute", 1f);
            Input.SetButton("I", true);
            RunUntil(() => Clip(hero) == "ThrowFail", 1f, "throw fails");
            Input.SetButton("I", false);
            HeroIdle();
            // The brute that could not be grabbed is left idle and free to move.
            Assert.True(Is(brute, "Idle") && brute.CanMove());
            Assert.False(brute.Grab(hero.gameObject));
            Assert.True(AkSoundEngine.WasPosted("Brute_Taunt", brute.gameObject));
        }

        [Fact]
        public void SpawnedEnemyPlaysItsSpawnStaysCalmAndAggroesWhenTheHeroComesNear()
        {
            Start();
            // Spawned by hand without StartAggressive and with Spawned set, so the enemy runs its
            // spawn and calm phases instead of going straight to aggression.
            var grunt = PoolManager.Pools[Enemies.PoolName].Spawn(Enemies.Prefab("Grunt"), hero.transform.position + new Vector3(8f, 0f), Quaternion.identity).GetComponent<Enemy>();
            grunt.Setup(Enemies.PoolName);
            grunt.Spawned = true;
            var ai = grunt.GetComponent<NodeCanvas.GraphOwner>();
            Frames(1);
            Assert.IsType<SpawningState>(grunt.State);
            Assert.Equal("Spawn", Clip(grunt));
            // While spawning the grunt cannot be targeted, and its AI stays off until after the
            // aggro animation.
            Assert.False(grunt.IsValidTarget(DamageType.None));
            Assert.False(ai.enabled);
            RunUntil(() => grunt.State is CalmState, 1f, "calm");
            Assert.Equal("Calm", Clip(grunt));
            // Thirty more frames with the hero 8 units away must not wake the grunt.
            Frames(30);
            Assert.True(grunt.State is CalmState && !ai.enabled);

            Input.SetAxis("Horizontal", 1f);
            RunUntil(() => Clip(grunt) == "Aggro", 2f, "aggro");
            Input.SetAxis("Horizontal", 0f);
            // The hero walks right until the grunt aggroes, so at that point the gap between them
            // lies between 0 and AggroRadius.
            Assert.InRange(grunt.transform.position.x - hero.transform.position.x, 0f, grunt.AggroRadius);
            Assert.False(ai.enabled);
            RunUntil(() => Is(grunt, "Idle"), 1f, "idle");
            // The AI is enabled one frame after the grunt reaches Idle, not on the same frame.
            Frames(1);
            Assert.True(ai.enabled);
        }

        /// <summary>Waits at 30 frames a second, for the longer boss phases.</summary>
        private static void Until(System.Func<bool> condition, float seconds, string what)
            => Assert.True(Engine.RunUntil(condition, seconds, 1f / 30f), what + " not reached within " + seconds + " s");

        private static bool Posted(string sound) => AkSoundEngine.WasPosted(sound);

        [Fact]
        public void BossBoxMaxStates()
        {
            Start();
            var boss = (BossBoxMax)Spawn("BossBoxMax", 1f);
            Assert.True(Posted("Music_Final_Boss") && Posted("BossBoxMax_Taunt"));
            Press("J");
            // The hero's punch leaves the boss at full health and posts the invincible-hit sound,
            // with the shield effect attached as a child.
            Assert.Equal(boss.Health.MaxValue, boss.Health.Value);
            Assert.True(Posted("BossBoxMax_Hit_Invincible") && boss.transform.Find("SuperShieldEffect(Clone)") != null);
            Attack(boss, "WarpPunch");
            Assert.Equal(10, hero.Health.Value);
            HeroIdle();
            Attack(boss, "GravityBlast");
            // WarpPunch takes 2 (12 to 10) and GravityBlast takes 3 more (to 7), also knocking the
            // hero down.
            Assert.Equal(7, hero.Health.Value);
            Assert.True(Is(hero, "KnockedDown"));

            Assert.True(boss.SetState("PowerPunch"));
            Until(() => Object.FindObjectsOfType<TurretProjectile>().Length == 1, 2f, "power punch shot");
            Assert.True(Posted("BossBoxMax_Beam_Start"));
            Until(() => Is(boss, "Idle"), 2f, "power punch done");

            boss.TeleportTarget = new GameObject("TeleportTarget").transform;
            // The target is placed 4 right and 1 up from the hero; the test compares only x and y,
            // because z is not part of the teleport check.
            boss.TeleportTarget.position = hero.transform.position + new Vector3(4f, 1f, 0f);
            Assert.True(boss.SetState("Teleport"));
            Assert.False(boss.IsValidTarget(DamageType.None));
            // Checked 0.45 s in, while the boss is still inside its teleport sequence.
            Seconds(0.45f);
            Assert.Equal("TeleportOut", Clip(boss));
            Until(() => Is(boss, "Idle"), 1f, "teleported");
            Assert.Equal((Vector2)boss.TeleportTarget.position, (Vector2)boss.transform.position);

            Assert.True(boss.SetState("Summon"));
            Assert.True(Posted("BossBoxMax_Spawn_Turret"));
            Until(() => Is(boss, "Idle"), 1.1f, "summoned");

            Assert.True(boss.SetState("Vulnerable"));
            Assert.True(Posted("BossBoxMax_Stunned_Start"));
            // After 3.8 s the boss must still be vulnerable, and it must leave within another 0.5
            // s, so the phase lasts between 3.8 and 4.3 s.
            Engine.Run(3.8f, 1f / 30f);
            Assert.True(Is(boss, "Vulnerable") && !Posted("BossBoxMax_Stunned_Stop"));
            Until(() => Is(boss, "Idle"), 0.5f, "vulnerable over");
            Assert.True(Posted("BossBoxMax_Stunned_Stop"));
        }

        [Fact]
        public void BossDarrellStatesAndDyingRunOff()
        {
            Start();
            var boss = (BossDarrell)Spawn("BossDarrell", 1f);
            Assert.True(Posted("Music_Darrell"));
            Attack(boss, "Punch");
            Assert.Equal(10, hero.Health.Value);
            HeroIdle();

            // Moved away from the hero first, so the test shows that the slam carries the boss
            // onto the hero's position.
            boss.transform.position += new Vector3(3f, 1f, 0f);
            Assert.True(boss.SetState("Slam"));
            // Body is raised in local space while the root stays put; during the rise the boss can
            // neither collide nor be targeted.
            Until(() => boss.Body.transform.localPosition.y > 10f, 1.5f, "rising");
            Assert.False(boss.WorldCollider.enabled);
            Assert.False(boss.IsValidTarget(DamageType.None));
            Until(() => hero.Health.Value < 10, 3f, "slammed");
            // Compares only x and y: the boss lands exactly on the hero's ground position.
            Assert.Equal((Vector2)hero.transform.position, (Vector2)boss.transform.position);
            Assert.True(Is(hero, "KnockedDown"));
            // The boss becomes a valid target again after landing, and its world collider is
            // turned back on at the same time.
            Until(() => boss.IsValidTarget(DamageType.None), 1f, "vulnerable");
            Assert.True(boss.WorldCollider.enabled);
            Until(() => Is(boss, "Idle"), 3f, "slam done");

            float x = boss.transform.position.x;
            Attack(boss, "Dash");
            Assert.True(Mathf.Abs(boss.transform.position.x - x) > 3f, "dashed");

            int deaths = 0;
            boss.OnDeath += () => deaths++;
            boss.transform.position = hero.transform.position + new Vector3(2f, 0f, 0f);
            // Killed directly with the hero as the killer, skipping the damage path.
            boss.Kill(hero.gameObject, DamageType.None, ImpactSound.None);
            Assert.IsType<DyingState>(boss.State);
            Assert.True(boss.GetComponentInChildren<ExplosionsOverlay>().enabled);
            Until(() => boss.State is BossDarrellDyingMoveState, 1f, "running off");
            // away is +1 when the boss is to the right of the hero and -1 when it is to the left;
            // with the boss placed 2 to the right it is +1, so the boss must end more than 3 units
            // further right.
            float from = boss.transform.position.x, away = Mathf.Sign(from - hero.transform.position.x);
            Assert.False(Posted("Music_Boss_Victory"));
            // The victory music is posted only after the run-off, once the boss has left the main
            // camera's view.
            Until(() => Posted("Music_Boss_Victory"), 5f, "off camera");
            Assert.False(boss.transform.IsSeenByMainCamera());
            Assert.True((boss.transform.position.x - from) * away > 3f, "ran away");
            // OnDeath comes last, after the victory music.
            Until(() => deaths == 1, 6f, "removed");
        }

        [Fact]
        public void BossShannonStates()
        {
            Start();
            var boss = (BossShannon)Spawn("BossShannon", 3f);
            Assert.True(Posted("Music_Shannon"));
            Attack(boss, "Saw");
            Assert.True(Posted("BossShannon_Dash_Start"));
            // The saw dash from 3 units right must hurt the hero and end on his left.
            Assert.True(hero.Health.Value < 12);
            Assert.True(boss.transform.position.x < hero.transform.position.x, "sawed past the hero");
            HeroIdle();
            boss.transform.position = hero.transform.position + new Vector3(3f, 0f, 0f);
            int health = hero.Health.Value;
            Attack(boss, "Beam");
            Assert.True(hero.Health.Value < health);

            Assert.True(boss.SetState("Mines"));
            Assert.Equal("Mines", Clip(boss));
            Until(() => Is(boss, "Idle"), 1.1f, "mines laid");
            Assert.True(boss.SetState("Vulnerable"));
            Assert.True(Posted("BossShannon_Stunned_Start"));
            Until(() => Is(boss, "Idle"), 3.1f, "vulnerable over");
            Assert.True(Posted("BossShannon_Stunned_Stop"));

            boss.Kill(hero.gameObject, DamageType.None, ImpactSound.None);
            // Unlike Darrell, Shannon has no run-off, and the victory music follows her death
            // within a second.
            Until(() => Posted("Music_Boss_Victory"), 1f, "victory music");
        }

        [Fact]
        public void PauseMenuStopsEnemiesAndResumesThemAsTheyWere()
        {
            Start();
            var grunt = Spawn("Grunt", 2f);
            // Sets an approach target to the right, so the grunt runs in a known direction even
            // though its behaviour tree is off.
            grunt.SteeringBehaviourSlots[(int)Enemy.SteeringSlots.Approach].Target = new ApproachLocationSteering { TargetLocation = new Vector2(8f, 3f) };
            Frames(5);
            Vector2 velocity = grunt.rigidbody2D.velocity;
            Assert.True(velocity.x > 1f);
            Assert.Equal("Run", Clip(grunt));

            Input.SetKey(KeyCode.Escape, true);
            Frames(1);
            Input.SetKey(KeyCode.Escape, false);
            // Escape pushes the pause menu onto the UI stack in a single frame.
            Assert.Equal("PauseMenu", BeltenixGame.Instance.UIStack.Peek());
            Assert.False(grunt.enabled);
            // Pausing disables the enemy, zeroes its velocity and switches it to the idle clip.
            Assert.Equal(Vector2.zero, grunt.rigidbody2D.velocity);
            Assert.Equal("Idle", Clip(grunt));
            float x = grunt.transform.position.x;
            Frames(30);
            Assert.Equal(x, grunt.transform.position.x);

            Program.Find("ResumeButton").GetComponent<UnityEngine.UI.Button>().Press();
            Assert.True(grunt.enabled);
            // Resuming puts back exactly the velocity the grunt had before the pause, so the run
            // carries on.
            Assert.Equal(velocity, grunt.rigidbody2D.velocity);
            Frames(5);
            Assert.True(grunt.transform.position.x > x);
            Assert.Equal("Run", Clip(grunt));
        }

        private int Hit(Entity target, Hero.AttackType type, int damage = 1, DamageType damageType = DamageType.None)
            => target.Hurt(hero.gameObject, damage, damageType, ImpactSound.None, type);

        [Fact]
        public void ThresholdBlockStopsTheFourthSameAttackUntilTheAttackChanges()
        {
            Start();
            var agile = Spawn("Agile", 1f);
            // The first three punches each deal 1 and the fourth is blocked, dealing 0 and playing
            // the Block clip.
            Assert.Equal(new[] { 1, 1, 1, 0 }, Enumerable.Range(0, 4).Select(i => Hit(agile, Hero.AttackType.Punch)));
            Assert.Equal("Block", Clip(agile));
            float x = agile.transform.position.x;
            Assert.Equal(1, Hit(agile, Hero.AttackType.Kick));
            Assert.Equal(1, Hit(agile, Hero.AttackType.Punch));
            // A kick and then a punch get through again. With BlockedDamage set to Kick, the next
            // kick is blocked straight away.
            agile.BlockedDamage = Hero.AttackType.Kick;
            Assert.Equal(0, Hit(agile, Hero.AttackType.Kick));
            // Five of the hits dealt 1 each, so health is 5 below the maximum.
            Assert.Equal(agile.Health.MaxValue - 5, agile.Health.Value);
            Frames(5);
            Assert.True(agile.transform.position.x > x, "pushed back by the block");
        }

        [Fact]
        public void DamageFromOthersIsTenfoldCappedAtWhatIsLeftAndFriendlyFireIsRefused()
        {
            Start();
            var a = Spawn("Grunt", 1f);
            var b = Spawn("Grunt", 3f);
            int kills = hero.HeroProfile.Statistics[Statistic.AgilesDefeated];
            // NoFriendlyFire damage from another enemy is refused and deals 0.
            Assert.Equal(0, a.Hurt(b.gameObject, 1, DamageType.NoFriendlyFire, ImpactSound.None));
            Assert.Equal(10, a.Hurt(b.gameObject, 1, DamageType.None, ImpactSound.None));
            // Damage from another enemy is multiplied by ten: the first 1 deals 10 of the grunt's
            // 12, and the second would deal 10 but is capped at the 2 that remain.
            Assert.Equal(2, a.Hurt(b.gameObject, 1, DamageType.None, ImpactSound.None));
            Assert.True(a.IsDead());
            // Killing an already dead enemy deals 0.
            Assert.Equal(0, a.Kill(hero.gameObject, DamageType.None, ImpactSound.None));

            b.Invincible = true;
            Assert.Equal(0, Hit(b, Hero.AttackType.Punch, 3));
            // Kill ignores Invincible and deals b's whole 12 health, yet the defeat statistic is
            // not increased here.
            Assert.Equal(12, b.Kill(hero.gameObject, DamageType.None, ImpactSound.None));
            Assert.IsType<DyingState>(b.State);
            Assert.Equal(kills, hero.HeroProfile.Statistics[Statistic.AgilesDefeated]);
        }

        [Fact]
        public void RapidHitsKnockDownAndASlamOnTheGroundIsACriticalKill()
        {
            Start();
            var grunt = Spawn("Grunt", 1f);
            int crits = hero.HeroProfile.Statistics[Statistic.HaveANiceCrit];
            for (int i = 0; i < 4; i++)
                Hit(grunt, Hero.AttackType.Punch);
            // Four quick punches only make the grunt flinch; the fifth knocks it down.
            Assert.Equal("Flinch", Clip(grunt));
            Hit(grunt, Hero.AttackType.Punch);
            Assert.True(Is(grunt, "KnockedDown"));
            // A kick on the knocked-down grunt deals 0.
            Assert.Equal(0, Hit(grunt, Hero.AttackType.Kick));
            // A Ground slam on the downed grunt deals all 7 that are left (12 minus the five
            // punches) and counts as a critical kill.
            Assert.Equal(7, Hit(grunt, Hero.AttackType.Slam, 1, DamageType.Ground));
            Assert.True(grunt.IsDead());
            Assert.Equal(crits + 1, hero.HeroProfile.Statistics[Statistic.HaveANiceCrit]);
        }

        [Fact]
        public void RiderDeathThrowsItsTreadsAndLeavesAThugDownAtHalfHealth()
        {
            Start();
            // Instantiated instead of taken from a pool, so the rider is destroyed after its death
            // rather than despawned.
            var rider = ((GameObject)Object.Instantiate(Enemies.Prefab("Rider"), hero.transform.position + new Vector3(2f, 0f), Quaternion.identity)).GetComponent<Rider>();
            rider.IsBehaviourTreeEnabled = false;
            Frames(1);
            GameObject thug = null;
            rider.DeathSpawned += spawn => thug = spawn;
            int kills = hero.HeroProfile.Statistics[Statistic.EnemiesDefeated];
            Hit(rider, Hero.AttackType.Punch, 100);
            Assert.Equal(kills + 1, hero.HeroProfile.Statistics[Statistic.EnemiesDefeated]);
            Assert.True(Posted("Rider_Destroyed"));
            var treads = Object.FindObjectsOfType<RiderTread>();
            Assert.Equal(2, treads.Length);
            // The product of the two vertical velocities is negative only when one tread moves up
            // and the other down.
            Assert.True(treads[0].rigidbody2D.velocity.y * treads[1].rigidbody2D.velocity.y < 0f, "treads split apart");

            RunUntil(() => thug != null, 0.5f, "death spawn");
            var grunt = thug.GetComponent<Enemy>();
            Assert.True(Is(grunt, "KnockedDown"));
            // The grunt spawned on the rider's death starts knocked down with 6 health, half of a
            // grunt's 12.
            Assert.Equal(6, grunt.Health.Value);

            var tread = treads[0];
            RunUntil(() => !tread.gameObject.activeSelf, 2f, "tread exploded by its own tree and back in its pool");
            Assert.False(PoolManager.Pools[RiderTread.TREAD_POOL_NAME].IsSpawned(tread.transform));
            // A pool whose name has the death-spawn prefix exists while the rider's remains are
            // still around.
            Assert.Contains(Object.FindObjectsOfType<SpawnPool>(), p => p.poolName.StartsWith(Entity.DEATH_SPAWN_POOL_PREFIX));
            Engine.Run(Entity.DESTROY_DELAY, 0.05f);
            // Unity's == reports the destroyed rider as null once DESTROY_DELAY has passed.
            Assert.True(rider == null, "destroyed after the delay");
            Frames(1);
            // One frame after the rider is destroyed, the death-spawn pool no longer exists.
            Assert.DoesNotContain(Object.FindObjectsOfType<SpawnPool>(), p => p.poolName.StartsWith(Entity.DEATH_SPAWN_POOL_PREFIX));
        }

        [Fact]
        public void PropFlashesOutAndShowsAgainWhenReused()
        {
            Start();
            Prop prop;
            MeshRenderer mesh;
            using (Engine.BuildScope())
            {
                // A prop is assembled by hand from just the components it needs, with one box
                // collider serving as both its world and its damage collider.
                var go = new GameObject("Crate", typeof(Rigidbody2D), typeof(Health), typeof(Animator), typeof(AnimationTriggerHandler));
                mesh = new GameObject("Mesh", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
                mesh.transform.SetParent(go.transform, false);
                prop = go.AddComponent<Prop>();
                prop.WorldCollider = prop.DamageCollider = go.AddComponent<BoxCollider2D>();
                prop.ExplodeAttackData = new MeleeAttackData();
                prop.DeathAnimation = Host.Projectiles.Clip("Death", 0.1f);
            }
            Frames(1);
            prop.Kill(hero.gameObject, DamageType.None, ImpactSound.None);
            // Waits past the dying fade so the mesh has been switched off.
            Seconds(DyingState.FADE_TIME + 0.2f);
            Assert.False(mesh.enabled);
            // Setup brings the prop back into use: it is alive again and its mesh is visible once
            // more.
            prop.Setup(null);
            Assert.True(mesh.enabled && !prop.IsDead());
        }
    }
}
