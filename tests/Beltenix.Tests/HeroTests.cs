/*
 * Exercises the hero in a running game: keys, gamepad buttons and touch drags on the TouchPanel,
 * the attack states they lead to, how inventory items add states and scale damage, super-tank
 * filling, hurt, death and revive, and pick-ups. Begin starts a game, waits for Idle and moves the
 * hero to a fixed spot; Attack waits for Idle, runs an input and waits for the named state, so
 * calls chain. Grunt spawns an enemy in front of the hero with its behaviour tree off, so only the
 * hero acts. Item counts are read and written through Profile with HeroAssets ids.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Wwise = AkSoundEngine;
using Xunit;
using Ids = Host.HeroAssets.Ids;

namespace Beltenix.Tests
{
    /// <summary>The hero: moving, attacking from input, moves from items, damage, super mode, hurt and death, pieces.</summary>
    public class HeroTests : GameTest
    {
        /// <summary>
        /// Set by Begin; every helper reading it needs Begin to have run first.
        /// </summary>
        private Hero hero;

        private Inventory Profile => hero.HeroProfile.Inventory;

        /// <summary>
        /// The current state's name; every wait here compares states by this string.
        /// </summary>
        private string State => Status.StateName(hero);

        /// <summary>A new game, the hero in the Plaza below its people and pick-ups.</summary>
        private void Begin()
        {
            hero = StartGame();
            RunUntil(() => State == "Idle", 5f, "hero in");
            // A fixed point, so positions set later in a test, such as below the heart piece, are
            // predictable.
            hero.transform.position = new Vector3(-4f, -4f, 0f);
            Frames(1);
        }

        private static void Press(string button)
        {
            // Down for one frame and up for one, so each call is a single press.
            Input.SetButton(button, true);
            Frames(1);
            Input.SetButton(button, false);
            Frames(1);
        }

        /// <summary>A touch on the TouchPanel from one screen point to another over some frames, as the host's drag.</summary>
        private static void Drag(float x1, float y1, float x2, float y2, int frames = 10)
        {
            // Press returns the pointer data that Move and Release reuse, so the three events form
            // one touch.
            var data = ExecuteEvents.Press(Program.Find("TouchPanel"), new Vector2(x1, y1));
            Frames(1);
            for (int i = 1; i <= frames; i++)
            {
                // Step i of n moves i/n of the way; with frames 1 the single move lands on the end
                // point, and with equal start and end points the touch never moves, as in a tap or
                // a hold.
                ExecuteEvents.Move(data, Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), i / (float)frames));
                Frames(1);
            }
            ExecuteEvents.Release(data);
            Frames(1);
        }

        private void Attack(System.Action input, string state)
        {
            // Each attack starts from Idle so a move left over from the previous one is not
            // mistaken for it; the state must then appear within half a second.
            RunUntil(() => State == "Idle", 2f, "idle before " + state);
            input();
            RunUntil(() => State == state, 0.5f, state);
        }

        /// <summary>A grunt that far in front of the hero, its AI off.</summary>
        private Enemy Grunt(float dx = 1f)
        {
            // Multiplying by the sign of the x scale puts the grunt on the side the hero faces: dx
            // 4 while facing left becomes -4.
            dx *= Mathf.Sign(hero.transform.localScale.x);
            var enemy = Object.Instantiate(Enemies.Prefab("Grunt"), hero.transform.position + new Vector3(dx, 0f, 0f), Quaternion.identity).GetComponent<Enemy>();
            enemy.IsBehaviourTreeEnabled = false;
            // Returns only once the grunt's state reports it can attack, within 2 seconds.
            RunUntil(() => enemy.State.CanAttack(), 2f, "grunt ready");
            return enemy;
        }

        [Fact]
        public void KeyboardGamepadAndLeftTouchDragMoveTheHeroWhoFacesTheWay()
        {
            Begin();
            Vector3 start = hero.transform.position;
            // Full right on the axis for 30 frames must carry the hero more than 1 unit and face
            // him right.
            Input.SetAxis("Horizontal", 1f);
            Frames(30);
            Input.SetAxis("Horizontal", 0f);
            Frames(2);
            Assert.True(hero.transform.position.x > start.x + 1f);
            Assert.True(hero.IsFacingRight());

            start = hero.transform.position;
            // Drags on the left of the screen move the hero: leftwards turns him, upwards moves
            // him up, and after release the gesture direction is zero.
            Drag(400f, 500f, 100f, 500f, 30);
            Assert.True(hero.transform.position.x < start.x - 0.5f);
            Assert.False(hero.IsFacingRight());
            Drag(400f, 500f, 400f, 800f, 30);
            Assert.True(hero.transform.position.y > start.y + 0.5f);
            Assert.Equal(Vector2.zero, hero.GetComponent<HeroMoveGestureHandler>().Direction);
        }

        [Fact]
        public void AttackInputsQueueTheirMovesAndATurnDropsTheQueue()
        {
            Begin();
            // J, K, X and B each map to a move; drags on the right choose by direction: none or a
            // hold punches, up throws, down slams, left and right kick that way and turn the hero.
            Attack(() => Press("J"), "Punch");
            Attack(() => Press("K"), "Slam");
            Attack(() => Press("X"), "Punch");
            Attack(() => Press("B"), "Kick");
            Attack(() => Drag(1400f, 500f, 1400f, 500f, 1), "Punch");
            Attack(() => Drag(1400f, 500f, 1400f, 500f, 20), "Punch"); // a hold
            Attack(() => Drag(1400f, 500f, 1400f, 800f), "Throw");
            Attack(() => Drag(1400f, 500f, 1400f, 200f), "Slam");
            Attack(() => Drag(1400f, 500f, 1100f, 500f), "KickLeft");
            Assert.False(hero.IsFacingRight());
            Attack(() => Drag(1400f, 500f, 1700f, 500f), "KickRight");

            // Queued during an attack, it waits for the state to allow it; steady input keeps it, a turn drops it.
            Input.SetAxis("Horizontal", 1f);
            Attack(() => Press("J"), "Punch");
            Press("L");
            RunUntil(() => State == "Kick", 1f, "queued kick");
            Attack(() => Press("J"), "Punch");
            Press("L");
            // Reversing direction for two frames after queuing keeps the kick from coming within a
            // second.
            Input.SetAxis("Horizontal", -1f);
            Frames(2);
            Input.SetAxis("Horizontal", 0f);
            Assert.False(Engine.RunUntil(() => State == "Kick", 1f));
        }

        [Fact]
        public void APunchSendsTurretShotsBackAndPassesOtherShots()
        {
            Begin();
            // The grunt, 4 units off, is passed to Setup for both shots.
            var grunt = Grunt(4f).gameObject;
            float facing = Mathf.Sign(hero.transform.localScale.x);
            // 1.1 in front and 0.6 up is taken to be within the punch's reach.
            Vector3 inReach = hero.transform.position + new Vector3(facing * 1.1f, 0.6f, 0f);
            BaseProjectile turretShot, bullet;
            using (Engine.PrefabScope())
            {
                turretShot = Projectiles.TurretShot();
                bullet = Projectiles.Bullet();
            }
            // Both projectiles start at rest at the same spot; only the TurretProjectile is
            // tracked, and the punch must give it velocity in the hero's facing direction.
            foreach (var prefab in new[] { bullet, turretShot })
                Object.Instantiate(prefab, inReach, Quaternion.identity).Setup(grunt, Vector2.zero, 0, DamageType.None, ImpactSound.None, 0f, Hero.AttackType.None);
            var shot = Object.FindObjectOfType<TurretProjectile>();
            Attack(() => Press("J"), "Punch");
            RunUntil(() => shot.GetComponent<Rigidbody2D>().velocity.x * facing > 0f, 0.5f, "shot sent back");
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void MoveItemsBuildTheStatesAndTheHighestOrderWins()
        {
            Begin();
            // Without move items the hero has these ten states, compared in key order.
            Assert.Equal(new[] { "Idle", "Kick", "KickLeft", "KickRight", "KnockedDown", "Punch", "Slam", "Taunt", "Throw", "VacuumPull" },
                hero.StatesByKey.Keys.OrderBy(k => k));
            Assert.IsType<HeroDashAttackState>(hero.StatesByKey["KickLeft"]);
            Assert.IsType<HeroThrowAttackState>(hero.StatesByKey["Throw"]);

            // BattleCry2 is added before BattleCry1, yet the state keeps Order 2, so the higher
            // order wins over the last added.
            Profile[HeroAssets.Id(Ids.BattleCry2)] = 1;
            Profile[HeroAssets.Id(Ids.BattleCry1)] = 1;
            Profile[HeroAssets.Id(Ids.PowerFist1)] = 1;
            var battleCry = Assert.IsType<BattleCryState>(hero.StatesByKey["BattleCry"]);
            Assert.Equal(2, battleCry.AttackData.Order);
            Assert.IsType<PowerFistState>(hero.StatesByKey["PowerFist"]);
        }

        [Fact]
        public void DamageDealtTakesTheBoosts()
        {
            Begin();
            Profile[HeroAssets.Id(Ids.PowerBands)] = 1;
            var enemy = Grunt();
            int before = enemy.Health.Value;
            Attack(() => Press("J"), "Punch");
            RunUntil(() => enemy.Health.Value < before, 1f, "hit");
            Assert.Equal(before - 3, enemy.Health.Value); // punch 2 × 1.5 power bands, rounded up
        }

        [Fact]
        public void AttackDamageRules()
        {
            Begin();
            // The prefab's boost is set to affect punches and kicks with ×1.2 and +3, so the
            // expected numbers do not depend on its stored values.
            var legwarmers = Resources.Load<GameObject>("Prefabs/Items/Boosts/CarbonFiberLegwarmers").GetComponent<HeroDamageBoost>();
            legwarmers.AttackType = Hero.AttackType.Punch | Hero.AttackType.Kick;
            legwarmers.DamageMultiplier = 1.2f;
            legwarmers.DamageAdder = 3;
            Profile[HeroAssets.Id(Ids.PowerBands)] = 1;
            Profile[HeroAssets.Id(Ids.CarbonFiberLegwarmers)] = 1;
            var punch = new HeroMeleeAttackData { HeroAttackType = Hero.AttackType.Punch, Damage = 10 };
            var kick = new HeroMeleeAttackData { HeroAttackType = Hero.AttackType.Kick, Damage = 10 };
            var slam = new HeroMeleeAttackData { HeroAttackType = Hero.AttackType.Slam, Damage = 10 };

            Assert.Equal(21, hero.GetAttackDamage(punch)); // 10 × 1.5 × 1.2 = 18, then + 3
            Assert.Equal(15, hero.GetAttackDamage(kick));  // 10 × 1.2 = 12, then + 3
            // Neither boost applies to a slam, so it stays 10.
            Assert.Equal(10, hero.GetAttackDamage(slam));
            legwarmers.DamageMultiplier = 1.25f;
            Profile[HeroAssets.Id(Ids.PowerBands)] = 0;
            Assert.Equal(16, hero.GetAttackDamage(kick));  // 12.5 rounded up once, before the adder

            // One filled tank lets super mode start, which doubles damage before
            // SuperModeDamageAdder is added.
            Profile[HeroAssets.Id(Ids.HeroSuperTank)] = 1;
            hero.Super.FillTanks(1f);
            Assert.True(hero.Super.TryStart());
            hero.SuperModeDamageAdder = 3;
            Assert.Equal(35, hero.GetAttackDamage(kick));  // 16 × 2 + 3
            hero.HasMaxDamage = true;
            // HasMaxDamage overrides every boost with int.MaxValue.
            Assert.Equal(int.MaxValue, hero.GetAttackDamage(kick));
        }

        [Fact]
        public void DamageFillsSuperAndFullTanksStartSuperModeForTheSuperMoves()
        {
            Begin();
            Profile[HeroAssets.Id(Ids.HeroSuperTank)] = 2;
            Profile[HeroAssets.Id(Ids.PowerFist1)] = 1;
            Profile[HeroAssets.Id(Ids.SpiritStrike1)] = 1;
            // One unit of super per damage point, so one punch on the grunt fills both tanks.
            hero.Super.FillPerDamage = 1f;
            var enemy = Grunt();
            // Space with empty tanks does not start super mode.
            Press("Space");
            Assert.False(hero.Super.IsSuperModeActive);
            Attack(() => Press("J"), "Punch");
            RunUntil(() => hero.Super.IsFull(), 1f, "super full");

            RunUntil(() => State == "Idle", 1f, "idle");
            Press("1");
            Press("3");
            Assert.Equal("Idle", State); // no super move outside super mode
            Press("Space");
            Assert.True(hero.Super.IsSuperModeActive);
            Attack(() => Press("1"), "PowerFist");
            RunUntil(() => hero.Super.FillAmount < 1f && enemy.IsDead(), 1f, "power fist drains a tank and fells the grunt");
            Attack(() => Press("3"), "SpiritStrike");
            RunUntil(() => !hero.Super.IsSuperModeActive, 1f, "spirit strike drains the last tank");

            // Full tanks also start super mode from LeftTrigger and from the on-screen
            // SuperModeButton, the tanks being drained and refilled between the two.
            hero.Super.FillTanks(2f);
            Press("LeftTrigger");
            Assert.True(hero.Super.IsSuperModeActive);
            hero.Super.DrainTanks(2f);
            hero.Super.FillTanks(2f);
            Program.Find("SuperModeButton").GetComponent<UnityEngine.UI.Button>().Press();
            Assert.True(hero.Super.IsSuperModeActive);
        }

        [Fact]
        public void DeathReturnsTheHeroToTheStartDoorWithFullHealth()
        {
            Begin();
            var attacker = Grunt(3f).gameObject;
            // 100 damage leaves the health item at 0, not a negative count.
            hero.Hurt(attacker, 100, DamageType.None, ImpactSound.None);
            Assert.Equal(0, Profile[HeroAssets.Id(Ids.Health)]);
            // Respawn may take up to 10 seconds and ends idle, at full health, at the start door.
            RunUntil(() => hero.Health.Value == hero.Health.MaxValue && hero.TransitionState == Hero.TransitionType.None
                && State == "Idle", 10f, "respawn");
            var startDoor = Object.FindObjectsOfType<Door>().Single(d => d.Node == DoorGraph.Instance.StartNode);
            Assert.True(Vector2.Distance(startDoor.InsideLocation, hero.transform.position) < 0.5f);
            Assert.Equal(1, hero.HeroProfile.Statistics[BELTENIX.Saves.Statistic.HeroDeaths]);
            Assert.Equal(12, Profile[HeroAssets.Id(Ids.Health)]);
        }

        [Fact]
        public void HurtRules()
        {
            Begin();
            var attacker = Grunt(3f).gameObject;
            // 2 damage from 12 leaves 10 and starts a flinch.
            hero.Hurt(attacker, 2, DamageType.None, ImpactSound.None);
            Assert.Equal("AnimationState", State); // the flinch
            Assert.Equal(0, hero.Hurt(attacker, 2, DamageType.None, ImpactSound.None)); // no hits while flinching
            Assert.Equal(10, Profile[HeroAssets.Id(Ids.Health)]);
            RunUntil(() => State == "Idle", 1f, "flinch over");
            // Invincibility lasts beyond the flinch, but less than 0.55 seconds more.
            Assert.True(hero.IsInvincible);
            Seconds(0.55f);
            Assert.False(hero.IsInvincible);

            Assert.False(Wwise.WasPosted("KO_Health_Low_Start"));
            // 9 more from 10 leaves 1, which starts the low-health sound; a knockdown puts the
            // hero in KnockedDown, where a ground hit deals nothing.
            hero.Hurt(attacker, 9, DamageType.Knockdown, ImpactSound.None);
            Assert.Equal("KnockedDown", State);
            Assert.True(Wwise.WasPosted("KO_Health_Low_Start"));
            Assert.Equal(0, hero.Hurt(attacker, 1, DamageType.Ground, ImpactSound.None));
            // Refilling health stops the low-health sound and sets the Player_Health RTPC to 1.
            hero.Health.ResetToFull();
            Assert.True(Wwise.WasPosted("KO_Health_Low_Stop"));
            Assert.Equal(1f, Wwise.RTPCValues["Player_Health"]);
        }

        [Fact]
        public void AReviveConsumableRevivesTheHeroWhereHeFell()
        {
            Begin();
            // With one revive consumable a fatal hit revives the hero where he fell: full health,
            // the item used up, normal time scale, and still near y -4 rather than at a door.
            Profile[HeroAssets.Id(Ids.ReviveConsumable)] = 1;
            hero.Hurt(Grunt(3f).gameObject, 100, DamageType.None, ImpactSound.None);
            RunUntil(() => State == "Idle", 5f, "revived");
            Assert.Equal(hero.Health.MaxValue, hero.Health.Value);
            Assert.Equal(0, Profile[HeroAssets.Id(Ids.ReviveConsumable)]);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(hero.transform.position.y < -3f);
        }

        [Fact]
        public void HeartAndSuperPiecesHealOrFillAndFourMakeAContainer()
        {
            Begin();
            // 5 health and 3 pieces; walking up into the piece heals to 12 and makes a fourth
            // piece.
            hero.Health.Set(5);
            Profile[HeroAssets.Id(Ids.HeartPiece)] = 3;
            hero.transform.position = new Vector3(1f, -2.3f, 0f); // below the Plaza's heart piece
            Input.SetAxis("Vertical", 1f);
            Frames(15);
            Input.SetAxis("Vertical", 0f);
            Assert.Equal(12, hero.Health.Value);
            // Four pieces become a container: the health item reaches 16, the pieces drop to 0 and
            // health fills to 16.
            RunUntil(() => Profile[HeroAssets.Id(Ids.HeroHeartContainer)] == 16, 10f, "heart container");
            Assert.Equal(0, Profile[HeroAssets.Id(Ids.HeartPiece)]);
            Assert.Equal(16, hero.Health.Value);

            // A super tank is given by adding a one-item inventory to the permanent one; the test
            // expects it to become one hero tank and the SuperTank count to return to 0.
            var tank = new Inventory();
            tank[HeroAssets.Id(Ids.SuperTank)] = 1;
            Gameplay.Instance.GetInventory(InventoryType.Permanent).Add(tank);
            RunUntil(() => hero.Super.TankCount == 1, 10f, "super tank");
            Assert.Equal(0, Profile[HeroAssets.Id(Ids.SuperTank)]);
        }
    }
}
