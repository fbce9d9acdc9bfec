/*
 * Builds the hero's move and damage-boost item prefabs in memory and registers each under its
 * resource path, so later loads by that path find them. Register runs the helpers in turn: each
 * makes a prefab tagged with its database id and path, then fills the returned move with attack
 * data or the boost with its damage numbers. Every clip the helpers build goes into the shared
 * Clips list, whose events call Trigger with a key. HeroScene copies that list into the hero's
 * animator, so Register has to run before the hero is built.
 */
using System;
using System.Collections.Generic;
using BELTENIX;
using BELTENIX.Items;
using UnityEngine;
using AttackType = Hero.AttackType;

namespace Host
{
    /// <summary>
    /// The hero's item prefabs (moves and damage boosts, at the resource paths of the shipped item database) with their
    /// attack data and blank clips whose events deal the damage, and the hero's own placeholder prefabs.
    /// </summary>
    public static class HeroAssets
    {
        /// <summary>Every clip the hero's moves play; the hero's Animator holds them all (it plays states by clip name).</summary>
        public static readonly List<AnimationClip> Clips = new List<AnimationClip>();

        /// <summary>Item n of the shipped database (ids 0000000n-0000-...).</summary>
        public static UnityGuid Id(int n) => UnityGuid.FromGuid(new Guid(n, 0, 0, new byte[8]));

        /// <summary>The numbers of the hero's items in the shipped database.</summary>
        public static class Ids
        {
            /// <summary>
            /// These are consecutive numbers from 4 to 27, and HeroScene passes the same constants
            /// to Id, so a prefab registered here and the id the hero looks up agree. For example,
            /// Id(Ids.Punch) is Id(11), whose first guid group is 0000000b and whose other bytes
            /// are zero.
            /// </summary>
            public const int HeroHeartContainer = 4, Health = 5, HeartPiece = 6, HeartContainer = 7, HeroSuperTank = 8,
            SuperTankPiece = 9, SuperTank = 10, Punch = 11, Kick = 12, KickLeft = 13, KickRight = 14, Slam = 15, Throw = 16,
            BattleCry1 = 17, BattleCry2 = 18, PowerFist1 = 19, PowerFist2 = 20, SpiritStrike1 = 21, SpiritStrike2 = 22,
            PowerBands = 23, CarbonFiberLegwarmers = 24, HealthConsumable = 25, SuperConsumable = 26, ReviveConsumable = 27;
        }

        /// <summary>
        /// The move helpers add 25 clips in all: two for each of the eleven attacks and three for
        /// the throw.
        /// </summary>
        public static void Register()
        {
            // Without this, a second Register would leave every clip in the list twice, and
            // HeroScene would copy the duplicates into the animator.
            Clips.Clear();
            // The last argument is the horizontal auto-target range, and the vertical range is a
            // third of it, so 1.5 gives 0.5.
            Melee<HeroMeleeAttackMove>(Ids.Punch, "Punch", AttackType.Punch, 2, DamageType.None, 1.5f);
            Melee<HeroMeleeAttackMove>(Ids.Kick, "Kick", AttackType.Kick, 3, DamageType.Knockback, 1.5f);
            // The side kicks differ only in the sign of the dash direction: -1 dashes along
            // negative x and 1 along positive x.
            Dash(Ids.KickLeft, "KickLeft", AttackType.KickLeft, -1f);
            Dash(Ids.KickRight, "KickRight", AttackType.KickRight, 1f);
            // With a range of 0, both auto-target ranges are 0, since 0 / 3 = 0.
            Melee<HeroMeleeAttackMove>(Ids.Slam, "Slam", AttackType.Slam, 3, DamageType.Ground | DamageType.Knockdown, 0f);
            ThrowMove();
            // BattleCry1 is order 1 with 5 damage and BattleCry2 is order 2 with 8, and each costs
            // one Super tank.
            Melee<BattleCryMove>(Ids.BattleCry1, "BattleCry1", AttackType.BattleCry, 5, DamageType.Knockdown, 0f, 1, 1);
            // Melee returns the move so this line can change its attack data afterwards.
            Melee<BattleCryMove>(Ids.BattleCry2, "BattleCry2", AttackType.BattleCry, 8, DamageType.Knockdown, 0f, 2, 1, "BattleCryMk2").AttackData.ImpactSound = ImpactSound.BattleCry_Mk2;
            // Shot ignores its second argument when the first is true, so both power fists fire
            // the same beam and differ in damage (10 and 16), order and extra key.
            Shooter<PowerFistMove>(Ids.PowerFist1, "PowerFist1", AttackType.PowerFist, 10, 1, Shot(true, false));
            Shooter<PowerFistMove>(Ids.PowerFist2, "PowerFist2", AttackType.PowerFist, 16, 2, Shot(true, false), "PowerFistMk2");
            Shooter<SpiritStrikeMove>(Ids.SpiritStrike1, "SpiritStrike1", AttackType.SpiritStrike, 3, 1, Shot(false, false));
            Shooter<SpiritStrikeMove>(Ids.SpiritStrike2, "SpiritStrike2", AttackType.SpiritStrike, 5, 2, Shot(false, true), "SpiritStrikeMk2");
            // PowerBands set multiplier 1.5 and adder 0 for punches and power fists, and the
            // legwarmers set multiplier 1 and adder 2 for the three kicks.
            Boost(Ids.PowerBands, "PowerBands", AttackType.Punch | AttackType.PowerFist, 1.5f, 0);
            Boost(Ids.CarbonFiberLegwarmers, "CarbonFiberLegwarmers", AttackType.Kick | AttackType.KickLeft | AttackType.KickRight, 1f, 2);
        }

        /// <summary>A blank clip sending the AnimationTriggerHandler's Trigger(key) at each (time, key).</summary>
        private static AnimationClip Clip(string name, float length, bool loop = false, params (float time, string key)[] triggers)
        {
            // Each event calls Trigger with the key as its string argument; HeroScene puts the
            // AnimationTriggerHandler on the hero's body.
            var clip = new AnimationClip { name = name, length = length, isLooping = loop };
            // A clip with no triggers carries no events, as the recover and throw-fail clips do.
            foreach (var (time, key) in triggers)
                clip.AddEvent(new AnimationEvent { functionName = "Trigger", time = time, stringParameter = key });
            Clips.Add(clip);
            return clip;
        }

        private static T Item<T, TItem>(int id, string path) where T : Component where TItem : Item
        {
            // The prefab is named after the last path segment, so "Prefabs/Items/Moves/Punch"
            // gives "Punch". A path with no slash makes LastIndexOf return -1, and the whole path
            // is used.
            var prefab = Engine.NewPrefab(path.Substring(path.LastIndexOf('/') + 1));
            var item = prefab.AddComponent<TItem>();
            item.Data.ItemID = Id(id);
            item.Data.ResourcePath = path;
            Resources.Register(path, prefab);
            // Returns the T the prefab already holds, and adds one only when GetComponent finds
            // none.
            return prefab.GetComponent<T>() ?? prefab.AddComponent<T>();
        }

        /// <summary>One attack: the clip with its trigger (at 0.05 s), then a recovery clip.</summary>
        private static AttackAnimationData[] Animation(string name, float length, string trigger, string extra = null)
        {
            // An extra key fires at 0 s, ahead of the main trigger at 0.05 s. BattleCry2, for
            // instance, gets "BattleCry2_Attack" with (0, "BattleCryMk2") and (0.05, "Damage").
            var attack = extra == null ? Clip(name + "_Attack", length, false, (0.05f, trigger)) : Clip(name + "_Attack", length, false, (0f, extra), (0.05f, trigger));
            return new[]
            {
                new AttackAnimationData
                {
                    // HitBounds is centred at (0.8, 0.6) with size (1.2, 1), so it spans x from
                    // 0.2 to 1.4 and y from 0.1 to 1.1.
                    Attack = attack,
                    Recover = Clip(name + "_Recover", 0.15f),
                    HitBounds = new Bounds(new Vector3(0.8f, 0.6f, 0f), new Vector3(1.2f, 1f, 1f)),
                    ContactPoint = new Vector2(0.5f, 0f),
                    ImpactEffectPoint = new Vector2(0.8f, 0.6f),
                },
            };
        }

        private static T Melee<T>(int id, string name, AttackType type, int damage, DamageType damageType, float autoTargetRange, int order = 0, int tanks = 0, string extra = null) where T : HeroMeleeAttackMove
        {
            var move = Item<T, HeroMoveItem>(id, "Prefabs/Items/Moves/" + name);
            move.AttackData = new HeroMeleeAttackData
            {
                HeroAttackType = type, Order = order, Damage = damage, DamageType = damageType, KnockbackForce = 300f,
                AutoTargetRangeX = autoTargetRange, AutoTargetRangeY = autoTargetRange / 3f, SuperTankCost = tanks,
                Effects = new GameObject[0], SuperEffects = new GameObject[0],
                AnimationDataList = Animation(name, 0.2f, "Damage", extra),
            };
            // Unlike the other helpers, this one returns the move so a caller can adjust it, as
            // Register does for BattleCry2.
            return move;
        }

        /// <summary>
        /// Every dash runs 0.25 s at speed 6 over 1.5 units, with 0.05 s to speed up and 0.05 s to
        /// slow down. Its clip sends DamageStart at 0.05 s.
        /// </summary>
        private static void Dash(int id, string name, AttackType type, float direction)
        {
            var move = Item<HeroDashAttackMove, HeroMoveItem>(id, "Prefabs/Items/Moves/" + name);
            move.AttackData = new HeroDashAttackData
            {
                HeroAttackType = type, Damage = 3, DamageType = DamageType.Knockback, KnockbackForce = 300f,
                DirectionOverride = new Vector2(direction, 0f), DashDuration = 0.25f, DashSpeed = 6f,
                DashAccelerationTime = 0.05f, DashDecelerationTime = 0.05f, DashDistance = 1.5f, Effects = new GameObject[0],
                AnimationDataList = Animation(name, 0.25f, "DamageStart"),
            };
        }

        /// <summary>
        /// The throw's animation list is empty; its three clips sit in the throw data instead, with
        /// "Grab" at 0.1 s and "Throw" at 0.3 s of a 0.5 s clip.
        /// </summary>
        private static void ThrowMove()
        {
            var move = Item<HeroThrowAttackMove, HeroMoveItem>(Ids.Throw, "Prefabs/Items/Moves/Throw");
            move.ThrowData = new HeroThrowAttackData
            {
                HeroAttackType = AttackType.Throw, Damage = 4, DamageType = DamageType.Throw | DamageType.Knockdown,
                AirDamageType = DamageType.ThrowAirImpact, AutoTargetRangeX = 1.5f, AutoTargetRangeY = 0.5f,
                ContactPoint = new Vector2(0.6f, 0f), AnimationDataList = new AttackAnimationData[0],
                Effects = new GameObject[0], SuperEffects = new GameObject[0],
                ThrowAnimation = Clip("Throw", 0.5f, false, (0.1f, "Grab"), (0.3f, "Throw")),
                ThrowFailAnimation = Clip("ThrowFail", 0.4f),
                ThrowMissAnimation = Clip("ThrowMiss", 0.3f),
            };
        }

        /// <summary>
        /// Every projectile move costs one Super tank and fires to the right from (1, 0.6), and its
        /// 0.3 s clip sends ShootProjectile at 0.05 s.
        /// </summary>
        private static void Shooter<T>(int id, string name, AttackType type, int damage, int order, BaseProjectile projectile, string extra = null) where T : HeroProjectileAttackMove
        {
            var move = Item<T, HeroMoveItem>(id, "Prefabs/Items/Moves/" + name);
            move.AttackData = new HeroProjectileAttackData
            {
                HeroAttackType = type, Order = order, Damage = damage, DamageType = DamageType.Knockdown, KnockbackForce = 400f,
                SuperTankCost = 1, Projectile = projectile, ProjectileSource = new Vector2(1f, 0.6f),
                DirectionOverride = Vector2.right, AngleLimit = 0f,
                AnimationDataList = Animation(name, 0.3f, "ShootProjectile", extra),
            };
        }

        private static void Boost(int id, string name, AttackType type, float multiplier, int adder)
        {
            var boost = Item<HeroDamageBoost, HeroDamageBoostItem>(id, "Prefabs/Items/Boosts/" + name);
            boost.AttackType = type;
            boost.DamageMultiplier = multiplier;
            boost.DamageAdder = adder;
        }

        /// <summary>The shots of the super moves: the projectiles area's power fist beam and spirit.</summary>
        private static BaseProjectile Shot(bool powerFist, bool level2)
        {
            // The projectile is built while the scope is open, and the scope is disposed once the
            // return value has been computed.
            using (Engine.PrefabScope())
                return powerFist ? (BaseProjectile)Projectiles.Beam() : Projectiles.Spirit(level2);
        }

        /// <summary>A prefab holding one component of that type (effects the hero instantiates).</summary>
        public static T Placeholder<T>(string name) where T : Component => Engine.NewPrefab(name).AddComponent<T>();
    }
}
