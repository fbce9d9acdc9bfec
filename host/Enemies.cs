/*
 * Builds every enemy prefab once at registration and gives each room a spawn pool for them.
 * Register empties the prefab dictionary and runs the kind builders inside one Engine.PrefabScope.
 * Each builder makes a Rig and calls Body for the shared object tree, components and clips. It
 * then fills its kind's attack data through Melee, Projectile, Clip and Dash, and ends with Done,
 * which builds the Animator controller from every clip the rig made and stores the prefab under
 * the rig's name. Grunt must run before Rider, whose death spawn points at the Grunt prefab. After
 * the builders, the coins row goes on the drop masks, and a room-content callback adds the pool.
 */
using System.Collections.Generic;
using System.Linq;
using BELTENIX.Items.Drops;
using BELTENIX.Steering;
using NodeCanvas;
using NodeCanvas.BehaviourTrees;
using PathologicalGames;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The enemy prefabs, as the game's prefabs hold them: the body (Rigidbody2D, Health, steering, an Animator whose
    /// clips carry the "Trigger" events the states wait for, the event relay, a blackboard and an empty behaviour tree
    /// that the AI fills in), a world collider at the feet, a damage collider over the body, a shadow and the sprite the
    /// shadow controller lifts. Kinds: Grunt, Agile, Brute, Rider (and its treads RiderTreadBack/RiderTreadFront),
    /// BossBoxMax, BossDarrell, BossShannon. Every room gets the "Enemies" spawn pool the battles and the AI spawn from.
    /// </summary>
    public static class Enemies
    {
        /// <summary>
        /// Used both as the pool object's name and as its SpawnPool's poolName, so anything that
        /// spawns enemies finds the pool by this string.
        /// </summary>
        public const string PoolName = "Enemies";

        /// <summary>
        /// Keyed by the rig name, such as "Grunt" or "RiderTreadBack", and filled only by Rig.Done;
        /// a second rig with the same name would overwrite the first.
        /// </summary>
        private static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Only valid after Register; an unknown kind throws KeyNotFoundException from the
        /// dictionary indexer.
        /// </summary>
        public static GameObject Prefab(string kind) => prefabs[kind];

        /// <summary>
        /// Includes the two tread kinds, since Tread registers them through Done like any other
        /// enemy.
        /// </summary>
        public static IEnumerable<string> Kinds => prefabs.Keys;

        public static void Register()
        {
            // Clearing first lets Register run again without keeping prefabs from an earlier run.
            prefabs.Clear();
            // Every object the builders create is made inside this scope, including the shield and
            // explosion objects that are not registered as kinds.
            using (Engine.PrefabScope())
            {
                // Only Grunt's result is kept, because Rider needs the Grunt object for its death
                // spawn.
                var grunt = Grunt();
                Agile();
                Brute();
                Rider(grunt);
                BoxMax();
                Darrell();
                Shannon();
            }
            // Every enemy but the treads drops from the drop table's coins row (the items' part registers the table).
            var coins = new DropTableRow { ID = Items.DropRowID.ToByteArray() };
            // Treads are recognised by their RiderTread component, so the coins row goes on the
            // other eight prefabs.
            foreach (var prefab in prefabs.Values.Where(p => p.GetComponent<RiderTread>() == null))
                prefab.GetComponent<Entity>().DropMask.SetRowInMask(coins, true);
            // Runs once per room with its root; SetParent with false keeps the pool at the root's
            // local origin.
            Scenes.RoomContent.Add((room, root) =>
            {
                var pool = new GameObject(PoolName);
                pool.transform.SetParent(root, false);
                pool.AddComponent<SpawnPool>().poolName = PoolName;
            });
        }

        /// <summary>
        /// The base damage flags for every melee attack here; Knockdown is OR-ed in per attack.
        /// Projectiles use their own type instead.
        /// </summary>
        private const DamageType EnemyHit = DamageType.NoFriendlyFire | DamageType.Knockback;

        #region Kinds

        /// <summary>The basic melee enemy (also the Rider's death spawn): the one enemy class with a plain punch, slower than
        /// the Agile and never blocking.</summary>
        private static Agile Grunt()
        {
            var r = new Rig("Grunt");
            // Health 12, top speed 2.5, built on the Agile class with only a punch set.
            var e = r.Body<Agile>(12, 2.5f, EntityNameKey.Char_Name_KO);
            e.HitKnockdownThreshold = 4;
            // Worked through Melee: the hit box is centred 0.7 right and 0.7 up and is 0.8 by 0.6.
            // The "Punch" clip lasts 0.4 s and sends "Damage" at 0.2 s.
            e.PunchAttackData = r.Melee<MeleeAttackData>("Punch", 1, EnemyHit, new Vector2(0.7f, 0.7f), new Vector2(0.8f, 0.6f), 0.4f, 0.2f);
            return r.Done(e);
        }

        private static void Agile()
        {
            var r = new Rig("Agile");
            var e = r.Body<Agile>(10, 4f, EntityNameKey.Char_Name_Agile);
            // Unlike the Grunt, this kind sets a block threshold and flinches only while idle.
            e.AttackBlockThreshold = 3;
            e.FlinchOnlyInIdle = true;
            // Same hit box as the Grunt's punch, but a quicker 0.3 s clip with the hit at 0.15 s.
            e.PunchAttackData = r.Melee<MeleeAttackData>("Punch", 1, EnemyHit, new Vector2(0.7f, 0.7f), new Vector2(0.8f, 0.6f), 0.3f, 0.15f);
            r.Done(e);
        }

        private static void Brute()
        {
            var r = new Rig("Brute");
            var e = r.Body<Brute>(30, 1.5f, EntityNameKey.Char_Name_Brute);
            e.CanBeThrown = false;
            e.CanBeKnockedDown = false;
            e.HitKnockdownThreshold = 8;
            // The extra "Shake" key fires at the same 0.05 s as "Damage". The box is centred low
            // at 0.5 by 0.4 and is 2 by 1.2 wide.
            e.SlamAttackData = r.Melee<JumpAttackData>("Slam", 2, EnemyHit | DamageType.Knockdown, new Vector2(0.5f, 0.4f), new Vector2(2f, 1.2f), 0.5f, 0.05f, "Shake");
            e.SlamAttackData.AnticipationTime = 1f;
            e.SlamAttackData.MaxJumpDistance = 4f;
            // Replaces the hold clip on the slam's only animation entry; Clip also adds the
            // looping "Slam_Jump" to this rig's controller.
            e.SlamAttackData.AnimationDataList[0].AnticipationHold = r.Clip("Slam_Jump", 0.5f, true);
            r.Done(e);
        }

        private static void Rider(Agile grunt)
        {
            // The treads get their own rigs and are registered as separate prefabs before the
            // Rider that references them.
            var back = Tread("RiderTreadBack");
            var front = Tread("RiderTreadFront");
            var r = new Rig("Rider");
            var e = r.Body<Rider>(20, 3f, EntityNameKey.Char_Name_Rider);
            e.CanBeThrown = false;
            e.CanBeKnockedDown = false;
            e.BackTread = back;
            e.FrontTread = front;
            e.MinTreadImpulseForce = 2f;
            e.MaxTreadImpulseForce = 4f;
            // The death spawn holds the Grunt prefab's object itself, which is why Grunt is built
            // first.
            e.DeathSpawn = new[] { grunt.gameObject };
            e.DeathSpawnDelay = 0.2f;
            // hitTime is 0, so the "Roll" clip sends no "Damage" event. Dash then gives 1 s at top
            // speed 8 over 6 units, with 0.5 s each of speeding up and slowing down.
            e.RollAttackData = Dash(r.Melee<DashAttackData>("Roll", 2, EnemyHit | DamageType.Knockdown, new Vector2(0.6f, 0.5f), new Vector2(1.2f, 0.8f), 0.5f, 0f), 1f, 8f, 6f);
            r.Done(e);
        }

        private static RiderTread Tread(string name)
        {
            var r = new Rig(name);
            // Speed 0 leaves the steering agent unable to move it; only the Rigidbody2D moves it,
            // with drag lowered below Body's default of 8.
            var e = r.Body<RiderTread>(4, 0f, EntityNameKey.Char_Name_Rider);
            e.StartAggressive = true;
            e.CanBeThrown = false;
            e.GetComponent<Rigidbody2D>().drag = 2f;
            // Centred on the feet (Vector2.zero) with a 1.6 by 1.2 box, so the explosion reaches
            // all around the tread.
            e.ExplodeAttackData = r.Melee<MeleeAttackData>("Explode", 2, EnemyHit | DamageType.Knockdown, Vector2.zero, new Vector2(1.6f, 1.2f), 0.5f, 0.1f, "Shake");
            return r.Done(e);
        }

        private static void BoxMax()
        {
            var r = new Rig("BossBoxMax");
            var e = r.Body<BossBoxMax>(80, 3f, EntityNameKey.Char_Name_BoxMax);
            e.CanBeThrown = false;
            e.OnlySuperDamage = true;
            e.WarpPunchAttackData = r.Melee<MeleeAttackData>("WarpPunch", 2, EnemyHit, new Vector2(0.8f, 0.7f), new Vector2(1f, 0.8f), 0.4f, 0.2f);
            e.GravityBlastAttackData = r.Melee<MeleeAttackData>("GravityBlast", 3, EnemyHit | DamageType.Knockdown, Vector2.zero, new Vector2(4f, 2f), 0.8f, 0.4f, "Shake");
            // The only ranged attack on this boss; the shot is a zig-zagging turret shot.
            e.PowerPunchAttackData = r.Projectile("PowerPunch", 2, Projectiles.TurretShot(zigZag: true));
            e.TeleportOutAnimation = r.Clip("TeleportOut", 0.3f);
            e.TeleportInAnimation = r.Clip("TeleportIn", 0.3f);
            e.SummonAnimation = r.Clip("Summon", 1f);
            e.VulnerableAnimation = r.Clip("Vulnerable", 0.5f, true);
            // A separate effect prefab: a root holding the shield sprite, offset 0.5 left and 0.8
            // up. FadeOut waits 0.2 s, then fades for 0.3 s.
            var shield = new GameObject("SuperShieldEffect");
            var sprite = new GameObject("Shield", typeof(SpriteRenderer));
            sprite.GetComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("Shield", 60, 120);
            sprite.transform.SetParent(shield.transform, false);
            sprite.transform.localPosition = new Vector3(-0.5f, 0.8f, 0f);
            var fade = shield.AddComponent<FadeOut>();
            fade.SafeDuration = 0.2f;
            fade.FadeDuration = 0.3f;
            e.SuperShieldEffectPrefab = shield;
            r.Done(e);
        }

        private static void Darrell()
        {
            var r = new Rig("BossDarrell");
            var e = r.Body<BossDarrell>(60, 3f, EntityNameKey.Char_Name_Darrel);
            e.CanBeThrown = false;
            // No drag: his dying run-off coasts on after it has sped up; no knockback either, so nothing else slides him.
            e.GetComponent<Rigidbody2D>().drag = 0f;
            e.CanBeKnockedBack = false;
            // Finds the "Body" child that Rig.Body always creates.
            e.Body = e.transform.Find("Body").gameObject;
            e.PunchAttackData = r.Melee<MeleeAttackData>("Punch", 2, EnemyHit, new Vector2(0.8f, 0.7f), new Vector2(1f, 0.8f), 0.4f, 0.2f);
            // The slam is centred on the feet with a wide 3 by 1.6 box, and it shakes at its 0.05
            // s hit.
            e.SlamAttackData = r.Melee<MeleeAttackData>("Slam", 3, EnemyHit | DamageType.Knockdown, Vector2.zero, new Vector2(3f, 1.6f), 0.5f, 0.05f, "Shake");
            // Dash over 1 s at top speed 9 for 7 units, so it speeds up and slows down for 0.5 s
            // each.
            e.DashAttackData = Dash(r.Melee<DashAttackData>("Dash", 2, EnemyHit | DamageType.Knockdown, new Vector2(0.6f, 0.7f), new Vector2(1.2f, 1f), 0.4f, 0f), 1f, 9f, 7f);
            e.SlamAnticipationAnimation = r.Clip("Slam_Anticipation", 0.4f);
            e.SlamRiseAnimation = r.Clip("Slam_Rise", 0.3f, true);
            e.SlamFallAnimation = r.Clip("Slam_Fall", 0.3f, true);
            e.SlamVulnerableAnimation = r.Clip("Slam_Vulnerable", 0.5f, true);
            e.SlamRecoveryAnimation = r.Clip("Slam_Recovery", 0.4f);
            e.DyingMoveAnimation = r.Clip("DyingMove", 0.5f, true);
            // A child one unit above the feet that plays 10 explosions over 1 s.
            var overlay = new GameObject("ExplosionsOverlay").AddComponent<ExplosionsOverlay>();
            overlay.transform.SetParent(e.transform, false);
            overlay.transform.localPosition = new Vector3(0f, 1f, 0f);
            overlay.Duration = 1f;
            overlay.Count = 10;
            // This clip is made outside the rig, so it goes into the explosion's own controller
            // and not into Darrell's.
            overlay.ExplosionClip = new AnimationClip { name = "Explosion", length = 0.4f };
            overlay.Explosion = new GameObject("Explosion", typeof(SpriteRenderer)).AddComponent<Animator>();
            overlay.Explosion.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { overlay.ExplosionClip } };
            r.Done(e);
        }

        private static void Shannon()
        {
            var r = new Rig("BossShannon");
            var e = r.Body<BossShannon>(60, 3f, EntityNameKey.Char_Name_Shannon);
            e.CanBeThrown = false;
            // Duration 1.2 gives 0.6 s of speeding up and 0.6 s of slowing down, with top speed 8
            // over 7 units.
            e.SawAttackData = Dash(r.Melee<DashAttackData>("Saw", 2, EnemyHit, new Vector2(0.7f, 0.6f), new Vector2(1.2f, 0.8f), 0.4f, 0f), 1.2f, 8f, 7f);
            e.BeamAttackData = r.Projectile("Beam", 2, Projectiles.TurretShot(seeking: true));
            e.MinesAnimation = r.Clip("Mines", 1f);
            e.VulnerableAnimation = r.Clip("Vulnerable", 0.5f, true);
            // The spots around her where her tree lays landmines.
            var spots = new GameObject("MineSpots").transform;
            spots.SetParent(e.transform, false);
            // Four spots: 1.5 left and 1.5 right at foot level, then 1 below and 1 above.
            foreach (var (x, y) in new[] { (-1.5f, 0f), (1.5f, 0f), (0f, -1f), (0f, 1f) })
            {
                var spot = new GameObject("MineSpot").transform;
                spot.SetParent(spots, false);
                spot.localPosition = new Vector3(x, y, 0f);
            }
            r.Done(e);
        }

        /// <summary>A dash of that length and top speed, speeding up for its first half and slowing down for the second (the
        /// body's drag would eat a coasting stretch between).</summary>
        private static DashAttackData Dash(DashAttackData data, float duration, float speed, float distance)
        {
            // Worked example: duration 1 sets both the acceleration and deceleration times to 0.5,
            // so the two phases fill the whole dash with no constant-speed stretch.
            data.DashDuration = duration;
            data.DashSpeed = speed;
            data.DashAccelerationTime = data.DashDecelerationTime = duration / 2f;
            data.DashDistance = distance;
            return data;
        }

        #endregion

        /// <summary>One prefab being built: its clips go into its Animator's controller.</summary>
        private sealed class Rig
        {
            /// <summary>
            /// The rig name becomes the object name, the sprite name, SoundPrefix, QuestKey and the
            /// prefabs key.
            /// </summary>
            private readonly string name;
            /// <summary>
            /// Gathers every clip made through Clip, in order; Done turns this list into the
            /// controller's clip list.
            /// </summary>
            private readonly List<AnimationClip> clips = new List<AnimationClip>();

            public Rig(string name) { this.name = name; }

            /// <summary>A clip; each trigger is (time, key) sent as Trigger(key), the AnimationTriggerHandler's event.</summary>
            public AnimationClip Clip(string clipName, float length, bool loop = false, params (float time, string key)[] triggers)
            {
                // Non-looping unless asked; every trigger pair becomes one AnimationEvent calling
                // "Trigger" with the key as its string parameter.
                var clip = new AnimationClip { name = clipName, length = length, isLooping = loop };
                foreach (var (time, key) in triggers)
                    clip.AddEvent(new AnimationEvent { functionName = "Trigger", stringParameter = key, time = time });
                clips.Add(clip);
                return clip;
            }

            /// <summary>
            /// Body must come before Done, which reads IdleAnimation for the default state.
            /// Kind-specific clips made later follow the common ones in the list.
            /// </summary>
            public T Body<T>(int health, float speed, EntityNameKey nameKey) where T : Enemy
            {
                var go = new GameObject(name);
                go.layer = LayerMask.NameToLayer("Enemies");
                // Drag 8 is the default for every kind; Tread and Darrell override it afterwards.
                go.AddComponent<Rigidbody2D>().drag = 8f;
                go.AddComponent<Health>().MaxValue = health;
                go.AddComponent<SteeringAgent>().MaxSpeed = speed;
                go.AddComponent<Animator>();
                go.AddComponent<AnimationTriggerHandler>();
                go.AddComponent<Blackboard>();
                // The tree starts empty; the owner is pointed at a BehaviourTree on the same
                // object.
                go.AddComponent<BehaviourTreeOwner>().BT = go.AddComponent<BehaviourTree>();
                var e = go.AddComponent<T>();

                // The sprite child sits 0.75 up, level with the damage collider's centre.
                var body = Child(go, "Body", new Vector3(0f, 0.75f, 0f));
                body.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, 80, 150);
                body.AddComponent<ShadowController>();
                var shadow = Child(go, "Shadow", Vector3.zero);
                shadow.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("Shadow", 80, 20);
                // Links the body's ShadowController to the Shadow on the shadow child.
                body.GetComponent<ShadowController>().shadow = shadow.AddComponent<Shadow>();
                var world = Child(go, "WorldCollider", Vector3.zero);
                // The world collider is the only child moved off the parent's "Enemies" layer,
                // which Child copies to the others.
                world.layer = LayerMask.NameToLayer("EnemiesSolid");
                world.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 0.3f);
                var damage = Child(go, "DamageCollider", new Vector3(0f, 0.75f, 0f));
                var box = damage.AddComponent<BoxCollider2D>();
                // Centred 0.75 up and 1.5 tall, the trigger box spans from the feet (0) to 1.5.
                box.size = new Vector2(0.8f, 1.5f);
                box.isTrigger = true;
                // GetComponent finds the BoxCollider2D added just above.
                e.WorldCollider = world.GetComponent<Collider2D>();
                e.DamageCollider = box;

                e.SoundPrefix = name;
                e.QuestKey = name;
                // Defaults for every kind, which the kind builders override afterwards, such as
                // CanBeKnockedDown on Brute and Rider.
                e.IsInterruptedByDamage = true;
                e.CanBeKnockedBack = true;
                e.CanBeKnockedDown = true;
                e.CanBeThrowKnockedDown = true;
                e.AggroRadius = 5f;
                e.EnemyInfo.NameKey = nameKey;
                e.EnemyInfo.Portrait = Scenes.BlankSprite(name + "_Portrait", 64, 64);
                // Fifteen common clips; these names repeat across rigs, but each rig's list holds
                // only its own.
                e.SpawnAnimation = Clip("Spawn", 0.6f);
                e.IdleAnimation = Clip("Idle", 1f, true);
                e.RunAnimation = Clip("Run", 0.5f, true);
                e.CalmAnimation = Clip("Calm", 1f, true);
                e.AggroAnimation = Clip("Aggro", 0.5f);
                e.FlinchAnimation = Clip("Flinch", 0.3f);
                e.BlockAnimation = Clip("Block", 0.3f);
                e.KnockedDownAnimation = Clip("KnockedDown", 0.8f);
                e.GetUpAnimation = Clip("GetUp", 0.4f);
                e.GrabbedAnimation = Clip("Grabbed", 0.5f, true);
                e.ThrownAnimation = Clip("Thrown", 0.3f, true);
                e.ThrowKnockedDownAnimation = Clip("ThrowKnockedDown", 0.8f);
                e.DeathAnimation = Clip("Death", 0.6f);
                e.ThrowDeathAnimation = Clip("ThrowDeath", 0.6f);
                e.TauntAnimation = Clip("Taunt", 0.75f);
                return e;
            }

            /// <summary>
            /// A melee attack with anticipation, attack and recovery clips; the attack clip sends "Damage" at hitTime
            /// (a dash attack, hitTime 0, opens its own damage window) plus any extra keys. The hit box is relative to the
            /// feet, facing right.
            /// </summary>
            public T Melee<T>(string attack, int damage, DamageType type, Vector2 hitCenter, Vector2 hitSize, float attackLength, float hitTime, params string[] extra) where T : MeleeAttackData, new()
            {
                // Worked cases: Brute's Slam gives [(0.05, Damage), (0.05, Shake)]. Tread's
                // Explode gives [(0.1, Damage), (0.1, Shake)]. Rider's Roll, with hitTime 0 and no
                // extras, gives none.
                var triggers = new List<(float, string)>();
                if (hitTime > 0f) triggers.Add((hitTime, "Damage"));
                triggers.AddRange(extra.Select(k => (hitTime, k)));
                // Every melee attack gets knockback force 200 and a single animation entry.
                // Anticipation and recovery last 0.3 s each, with clips named
                // attack+"_Anticipation", attack and attack+"_Recover".
                return new T
                {
                    Effects = new GameObject[0],
                    Damage = damage,
                    DamageType = type,
                    KnockbackForce = 200f,
                    AnimationDataList = new[]
                    {
                        new AttackAnimationData
                        {
                            // ContactPoint keeps the box's x on the ground line (y 0), while the
                            // impact effect sits at the box centre.
                            Anticipation = Clip(attack + "_Anticipation", 0.3f),
                            Attack = Clip(attack, attackLength, false, triggers.ToArray()),
                            Recover = Clip(attack + "_Recover", 0.3f),
                            HitBounds = new Bounds(hitCenter, hitSize),
                            ContactPoint = new Vector2(hitCenter.x, 0f),
                            ImpactEffectPoint = hitCenter,
                        },
                    },
                };
            }

            /// <summary>A projectile attack whose attack clip shoots at 0.2 s, from chest height in front.</summary>
            public ProjectileAttackData Projectile(string attack, int damage, BaseProjectile projectile) => new ProjectileAttackData
            {
                Damage = damage,
                // Not NoFriendlyFire: a shot the hero punches back hurts the boss who fired it.
                DamageType = DamageType.Knockback,
                Projectile = projectile,
                ProjectileSource = new Vector2(0.6f, 0.8f),
                AngleLimit = 0f,
                AnimationDataList = new[]
                {
                    new AttackAnimationData
                    {
                        // Anticipation 0.4 s, attack 1.2 s with the shot at 0.2 s, recovery 0.3 s;
                        // AngleLimit 0.
                        Anticipation = Clip(attack + "_Anticipation", 0.4f),
                        Attack = Clip(attack, 1.2f, false, (0.2f, "ShootProjectile")),
                        Recover = Clip(attack + "_Recover", 0.3f),
                    },
                },
            };

            /// <summary>The Animator's controller, with the "Shader Layer" whose "Damage" clip is the hurt flash.</summary>
            public T Done<T>(T e) where T : Enemy
            {
                // The hurt-flash clip is added last, so it is in the list the controller takes.
                Clip("Damage", 0.2f);
                e.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController
                {
                    animationClips = clips.ToArray(),
                    layers = new[] { "Base Layer", "Shader Layer" },
                    defaultState = e.IdleAnimation.name,
                };
                // Registers the finished object under the rig name; Done adds a new "Damage" clip
                // on every call, so each rig calls it once.
                prefabs[name] = e.gameObject;
                return e;
            }

            private static GameObject Child(GameObject parent, string childName, Vector3 position)
            {
                var go = new GameObject(childName);
                // Copying the parent's layer puts every child on "Enemies" unless changed
                // afterwards.
                go.layer = parent.layer;
                go.transform.SetParent(parent.transform, false);
                go.transform.localPosition = position;
                return go;
            }
        }
    }
}
