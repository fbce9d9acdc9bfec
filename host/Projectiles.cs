using System;
using System.Linq;
using BELTENIX;
using BELTENIX.Depth;
using BELTENIX.Effects;
using BELTENIX.Hazards;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Steering;
using BELTENIX.World;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Conditions;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Prefabs of the projectiles, the beam (its look a GafBeam), the spirit strike, the turret and the
    /// landmine, for the states and moves of the other areas to shoot or place; the Alley's charge gate, slam gate, landmine,
    /// hazards and the dolly cart (shown while Quest01 runs); and the Docks' effects: a gangway skewed between its posts
    /// (DepthSkewer), a drifting buoy (Drift) and scrolling clouds (ScrollingBackground).
    /// </summary>
    public static class Projectiles
    {
        public const string ChargeGateItem = "Prefabs/Items/WorldObjects/Alley/ChargeGate";
        public const string SlamGateItem = "Prefabs/Items/WorldObjects/Alley/SlamGate";
        public const string Quest01 = "00000020-0000-0000-0000-000000000000";

        public static void Register()
        {
            // The project's collision matrix for these layers: shots burst on walls and obstacles only (what they hit they
            // hurt through their own box casts), and floor hazards feel only the feet of the hero and of enemies.
            int projectiles = LayerMask.NameToLayer("Projectiles"), hazard = LayerMask.NameToLayer("Hazard");
            for (int layer = 0; layer < 32; layer++)
            {
                string name = LayerMask.LayerToName(layer);
                Physics2D.IgnoreLayerCollision(projectiles, layer, name != "Default" && name != "Obstacles");
                Physics2D.IgnoreLayerCollision(hazard, layer, name != "Hero" && name != "EnemiesSolid");
            }
            Resources.Register(ChargeGateItem, WorldItem(ChargeGateItem, 48));
            Resources.Register(SlamGateItem, WorldItem(SlamGateItem, 49));
            Scenes.RoomContent.Add((room, root) =>
            {
                if (room == "Alley") BuildAlley(root);
                else if (room == "Docks") BuildDocks(root);
            });
        }

        /// <summary>
        /// The Alley's interactables, west of its battle and off the path along y 0 from door to door: the gates on the north
        /// side, a mine in the north-west corner (it wakes only to a hero coming within 2.5), the hazards on the south side.
        /// </summary>
        private static void BuildAlley(Transform root)
        {
            ChargeGate(root, new Vector2(-4.5f, 2.5f), Resources.Load<Item>(ChargeGateItem));
            SlamGate(root, new Vector2(-2f, 2.5f), Resources.Load<Item>(SlamGateItem));
            Hazard<DamageOverTime>(root, "AcidPuddle", new Vector2(-6.5f, -2.5f));
            Hazard<Slow>(root, "Mud", new Vector2(-4.5f, -2.5f));
            Hazard<DamageOverDistance>(root, "Glass", new Vector2(-2.5f, -2.5f));
            Place(Landmine(), root, new Vector2(-8.2f, 3.4f));
            // Once woken the cart moves itself under Gameplay and is kept until its quest ends: built once.
            if (Gameplay.Instance != null && Gameplay.Instance.GetComponentInChildren<FollowHeroPlatform>(true) != null)
                return;
            var dolly = Place(DollyCart(), root, new Vector2(-6f, -1f));
            dolly.SetActive(false);
            // The cart belongs to Quest01: the room's customizer shows it only while that quest runs.
            var customizer = root.GetComponentInChildren<WorldCustomizer>(true);
            if (customizer != null)
            {
                var shown = new QuestCondition { Requirement = QuestCondition.ConditionType.CurrentQuestIs, ItemOrQuestID = UnityGuid.FromGuid(new Guid(Quest01)) };
                shown.Objects.Add(dolly);
                customizer.Channels.Add(new WorldCustomizationChannel { Conditions = { shown } });
            }
        }

        /// <summary>The Docks' effects, north of the way from door to door: the gangway at y 3, the buoy on the water, the clouds above.</summary>
        private static void BuildDocks(Transform root)
        {
            var gangway = Child(root, "Gangway", new Vector2(0f, 3f));
            var skewer = gangway.AddComponent<DepthSkewer>();
            skewer.Target = Child(gangway.transform, "Plank", Vector2.zero, 100).transform;
            skewer.TopLeft = Child(gangway.transform, "PostTopLeft", new Vector2(-1.5f, 0.5f), 20).AddComponent<DepthInfo>();
            skewer.BottomRight = Child(gangway.transform, "PostBottomRight", new Vector2(1.5f, -0.5f), 20).AddComponent<DepthInfo>();

            var buoy = Child(root, "Buoy", new Vector2(-3f, 5f), 30);
            buoy.AddComponent<CircleCollider2D>().isTrigger = true;
            buoy.AddComponent<Rigidbody2D>().drag = 2f;
            buoy.AddComponent<Drift>().Force = 20f;

            var clouds = Child(root, "Clouds", new Vector2(0f, 7f)).AddComponent<ScrollingBackground>();
            clouds.Extents = new Vector3(30f, 2f, 1f);
            clouds.BaseSpeed = 0.5f;
            foreach (float x in new[] { -10f, 0f, 10f })
                Child(clouds.transform, "Cloud", new Vector2(x, 0f), 80);
        }

        #region Building blocks

        public static AnimationClip Clip(string name, float length, bool loop = false, params (float time, string trigger)[] triggers)
        {
            return new AnimationClip
            {
                name = name, length = length, isLooping = loop,
                events = triggers.Select(t => new AnimationEvent { time = t.time, functionName = "Trigger", stringParameter = t.trigger }).ToArray(),
            };
        }

        /// <summary>An Animator playing these clips (the first by default), its events heard by an AnimationTriggerHandler.</summary>
        public static Animator Animate(GameObject go, params AnimationClip[] clips)
        {
            go.AddComponent<AnimationTriggerHandler>();
            var animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
            return animator;
        }

        private static GameObject Child(Transform parent, string name, Vector2 position, int spriteSize = 0)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            if (spriteSize > 0) go.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, spriteSize, spriteSize);
            return go;
        }

        private static GameObject Place(GameObject prefab, Transform root, Vector2 position)
        {
            var go = UnityEngine.Object.Instantiate(prefab, root);
            go.name = prefab.name;
            go.transform.localPosition = position;
            return go;
        }

        /// <summary>The world object a Persistable stands for: an item prefab with that database id.</summary>
        private static GameObject WorldItem(string path, int id)
        {
            var prefab = Engine.NewPrefab(System.IO.Path.GetFileName(path));
            var data = prefab.AddComponent<SimpleItem>().ConcreteData;
            data.ItemID = UnityGuid.FromGuid(new Guid(id, 0, 0, new byte[8]));
            data.ResourcePath = path;
            return prefab;
        }

        private static T Projectile<T>(string name, float radius = 0.2f) where T : BaseProjectile
        {
            var go = Engine.NewPrefab(name);
            go.layer = LayerMask.NameToLayer("Projectiles");
            var collider = go.AddComponent<CircleCollider2D>();
            collider.radius = radius;
            collider.isTrigger = true;
            Child(go.transform, "Sprite", Vector2.zero, 30);
            return go.AddComponent<T>();
        }

        #endregion

        #region Projectiles

        /// <summary>An enemy shot (pool "Projectiles") that explodes in 0.25 s; it may seek the enemies' target or zig-zag.</summary>
        public static TurretProjectile TurretShot(bool seeking = false, bool zigZag = false)
        {
            var shot = Projectile<TurretProjectile>(seeking ? "SeekingShot" : zigZag ? "ZigZagShot" : "TurretShot");
            shot.Seeking = seeking;
            shot.ZigZag = zigZag;
            shot.ZigzagFrequency = 8f;
            shot.ZigzagAmplitude = 0.5f;
            shot.TimeOut = 4f;
            shot.ExplodeAnim = Clip("Explode", 0.25f, false, (0.25f, "Done"));
            Animate(shot.transform.GetChild(0).gameObject, Clip("Fly", 0.5f, true), shot.ExplodeAnim);
            return shot;
        }

        /// <summary>A turret's bullet, destroyed once its explosion is done.</summary>
        public static SimpleProjectile Bullet()
        {
            var bullet = Projectile<SimpleProjectile>("Bullet");
            bullet.TimeOut = 3f;
            bullet.ExplodeAnim = Clip("Explode", 0.25f, false, (0.25f, "Done"));
            Animate(bullet.transform.GetChild(0).gameObject, Clip("Fly", 0.5f, true), bullet.ExplodeAnim);
            return bullet;
        }

        /// <summary>A turret shooting bullets to its left every <paramref name="period"/> seconds (its clip's "Shoot" trigger).</summary>
        public static ProjectileShooter Turret(BaseProjectile projectile, float period = 2f, int damage = 1)
        {
            var go = Engine.NewPrefab("Turret");
            Animate(Child(go.transform, "Gun", Vector2.zero, 50), Clip("Shoot", period, true, (period * 0.5f, "Shoot")));
            var shooter = go.AddComponent<ProjectileShooter>();
            shooter.Projectile = projectile;
            shooter.Direction = Vector2.left;
            shooter.Damage = damage;
            shooter.OffsetX = -0.5f;
            return shooter;
        }

        /// <summary>The power fist's beam (pool "HeroProjectiles"): 8 units long, 1 s, a tick every 0.3 s, a fading stop effect.</summary>
        public static DamageBeam Beam()
        {
            var beam = Engine.NewPrefab("PowerFistBeam").AddComponent<DamageBeam>();
            beam.Distance = 8f;
            beam.DamageThickness = 1f;
            var effect = Child(beam.transform, "BeamEffect", new Vector2(0.5f, 0f));
            effect.AddComponent<BeamEffect>();
            // Its baked GAF look: anticipation, a loop for the rest of the beam's Duration, then the fade-out.
            var gaf = Child(effect.transform, "Gaf", Vector2.zero).AddComponent<GafBeam>();
            gaf.Anticipation = Clip("Anticipation", 0.25f);
            gaf.Loop = Clip("Loop", 0.25f, true);
            gaf.Fadeout = Clip("Fadeout", 0.25f);
            gaf.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { gaf.Anticipation, gaf.Loop, gaf.Fadeout } };
            beam.StopEffect = Engine.NewPrefab("PowerFistStop");
            beam.StopEffect.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("PowerFistStop", 60, 60);
            var fade = beam.StopEffect.AddComponent<FadeOut>();
            fade.SafeDuration = 0.2f;
            fade.FadeDuration = 0.3f;
            return beam;
        }

        /// <summary>The spirit of the spirit strike (pool "HeroProjectiles").</summary>
        public static SpiritStrikeProjectile Spirit(bool level2 = false)
        {
            var spirit = Projectile<SpiritStrikeProjectile>(level2 ? "SpiritStrike2" : "SpiritStrike", 0.4f);
            spirit.Level2 = level2;
            spirit.Speed = 8f;
            spirit.Sprite = spirit.GetComponentInChildren<SpriteRenderer>(true);
            return spirit;
        }

        #endregion

        #region Alley objects

        /// <summary>A mine that stays buried until the hero comes near, then rises and explodes beside him, leaving a hole.</summary>
        public static GameObject Landmine()
        {
            var go = Engine.NewPrefab("Landmine");
            go.layer = LayerMask.NameToLayer("Enemies");
            var world = Child(go.transform, "World", Vector2.zero).AddComponent<CircleCollider2D>();
            world.radius = 0.3f;
            world.gameObject.layer = LayerMask.NameToLayer("EnemiesSolid");
            var hurt = Child(go.transform, "Damage", new Vector2(0f, 0.3f)).AddComponent<BoxCollider2D>();
            hurt.gameObject.layer = go.layer;
            hurt.size = new Vector2(0.8f, 0.6f);
            hurt.isTrigger = true;
            go.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("Landmine", 60, 40);
            go.AddComponent<Health>().MaxValue = 1;
            go.AddComponent<SteeringAgent>().MaxSpeed = 2f;
            go.AddComponent<NodeCanvas.Blackboard>();
            var explode = Clip("Explode", 0.6f, false, (0.15f, "Shake"), (0.2f, "Damage"), (0.3f, "Hole"));
            var clips = new[]
            {
                Clip("Buried", 1f, true), Clip("Rise", 0.5f), Clip("Idle", 1f, true), Clip("Run", 0.5f, true),
                Clip("Flinch", 0.3f), Clip("Death", 0.3f), explode, Clip("Damage", 0.2f),
            };
            Animate(go, clips).runtimeAnimatorController.layers = new[] { "Base Layer", "Shader Layer" };
            var mine = go.AddComponent<Landmine>();
            mine.EnemyInfo.Portrait = Scenes.BlankSprite("Landmine_Portrait", 64, 64);
            mine.WorldCollider = world;
            mine.DamageCollider = hurt;
            mine.CalmAnimation = clips[0];
            mine.AggroAnimation = clips[1];
            mine.IdleAnimation = clips[2];
            mine.RunAnimation = clips[3];
            mine.FlinchAnimation = clips[4];
            mine.DeathAnimation = clips[5];
            mine.AggroRadius = 2.5f;
            mine.SoundPrefix = mine.QuestKey = "Landmine";
            mine.ExplodeAttackData = new MeleeAttackData
            {
                Damage = 2, EffectRequiresDamage = false, Effects = new GameObject[0],
                AnimationDataList = new[] { new AttackAnimationData { Attack = explode, HitBounds = new Bounds(new Vector3(0f, 0.3f), new Vector3(2.5f, 1.5f)) } },
            };
            mine.HolePrefab = Engine.NewPrefab("Hole");
            mine.HolePrefab.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("Hole", 80, 40);
            // Its AI: explode once the hero is within the blast, otherwise close in on him.
            var tree = go.AddComponent<BehaviourTree>();
            tree.primeNode = new BTSelector(
                new BTSequencer(new BTCondition(new InAttackRange { AttackKey = global::Landmine.ATTACK_KEY_EXPLODE }),
                    new BTAction(new SetState { StateKey = global::Landmine.ATTACK_KEY_EXPLODE })),
                new BTAction(new GoToAttackLocation { AttackKey = global::Landmine.ATTACK_KEY_EXPLODE }));
            go.AddComponent<BehaviourTreeOwner>().BT = tree;
            return go;
        }

        /// <summary>A generator that charges with the hero's hits (its bar shows how far), kept once full.</summary>
        public static ChargeGate ChargeGate(Transform root, Vector2 position, Item item)
        {
            var go = Child(root, "ChargeGate", position);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1.2f, 2f);
            go.AddComponent<Persistable>().Node = item;
            var gate = go.AddComponent<ChargeGate>();
            gate.ShakeTarget = Child(go.transform, "Body", Vector2.zero, 100).transform;
            gate.SuccessSprite = Child(go.transform, "Success", new Vector2(0f, 1.2f), 30).GetComponent<SpriteRenderer>();
            var bar = Child(go.transform, "Bar", new Vector2(0.8f, -0.9f), 1).AddComponent<ChargeGateBar>();
            bar.ChargeGate = gate;
            return gate;
        }

        /// <summary>A gate only a slam opens, kept open.</summary>
        public static SlamGate SlamGate(Transform root, Vector2 position, Item item)
        {
            var go = Child(root, "SlamGate", position);
            go.AddComponent<BoxCollider2D>().size = new Vector2(1.5f, 2f);
            go.AddComponent<Persistable>().Node = item;
            var gate = go.AddComponent<SlamGate>();
            gate.UpState = Child(go.transform, "Up", Vector2.zero, 100);
            gate.DownState = Child(go.transform, "Down", new Vector2(0f, -0.8f), 40);
            return gate;
        }

        /// <summary>A patch of floor 1.5 × 1 on the Hazard layer.</summary>
        public static T Hazard<T>(Transform root, string name, Vector2 position) where T : MonoBehaviour
        {
            var size = new Vector2(1.5f, 1f);
            var go = Child(root, name, position);
            go.layer = LayerMask.NameToLayer("Hazard");
            go.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, 150, 100);
            var zone = go.AddComponent<BoxCollider2D>();
            zone.size = size;
            zone.isTrigger = true;
            return go.AddComponent<T>();
        }

        /// <summary>The hover dolly of the delivery quest.</summary>
        public static GameObject DollyCart()
        {
            var go = Engine.NewPrefab("DollyCart");
            go.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("DollyCart", 120, 60);
            go.AddComponent<SteeringAgent>().MaxSpeed = 4f;
            go.GetComponent<Rigidbody2D>().drag = 8f;
            var dolly = go.AddComponent<FollowHeroPlatform>();
            dolly.WakeRadius = 1.5f;
            dolly.PackageSprite = Child(go.transform, "Package", new Vector2(0f, 0.5f), 40).GetComponent<SpriteRenderer>();
            dolly.RiseAnimation = Clip("Rise", 0.5f);
            dolly.FallAnimation = Clip("Fall", 0.5f);
            dolly.RingPulseAnimation = Clip("Pulse", 1f, true);
            dolly.RingWaitAnimation = Clip("Wait", 1f, true);
            dolly.PlatformAnimator = Animate(Child(go.transform, "Platform", Vector2.zero), dolly.FallAnimation, dolly.RiseAnimation);
            dolly.RingAnimator = Animate(Child(go.transform, "Ring", Vector2.zero, 80), dolly.RingWaitAnimation, dolly.RingPulseAnimation);
            dolly.Marker = Child(go.transform, "Marker", new Vector2(0f, 1.5f), 30);
            return go;
        }

        #endregion
    }
}
