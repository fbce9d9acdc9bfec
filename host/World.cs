using System;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Depth;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Sound;
using BELTENIX.Steering;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using BELTENIX.World;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Conditions;
using NodeCanvas.Variables;
using PathologicalGames;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The world: the door graph ("Data/DoorGraph"), zone Downtown (Yard, Plaza, the start room, and Alley) and zone
    /// Harbor (Docks and the driving room Highway), rooms 20 units wide with a door at each linked end; a battle in Alley;
    /// in Docks a battle totem, a Brute and Rider battle and the bosses' battle; in Yard a battle that starts as the hero
    /// comes in, an endless one and two turrets; and the RoomSelect overlay.
    /// </summary>
    public static partial class Scenes
    {
        public const float DoorX = 9f;

        /// <summary>World items of the item database (world block).</summary>
        public static readonly UnityGuid AlleyBattleID = ItemID(0x2e), DocksTotemID = ItemID(0x2f);
        private static readonly string[] RoomNames = { "Plaza", "Alley", "Docks", "Highway", "Yard" };
        private const int FirstRoomItem = 0x2a, YardRoomItem = 0x3d;
        private static SimpleItem alleyBattle, docksTotem;
        private static ProjectileShooter turret;

        public static UnityGuid ItemID(int n) => UnityGuid.FromGuid(new Guid(n, 0, 0, new byte[8]));

        static partial void RegisterWorld()
        {
            var downtown = NewZone("Downtown", FloorSurface.FloorType.Concrete);
            var harbor = NewZone("Harbor", FloorSurface.FloorType.Wood);
            var graph = ScriptableObject.CreateInstance<DoorGraph>();
            graph.Rooms = new RoomNode[RoomNames.Length];
            for (int i = 0; i < RoomNames.Length; i++)
            {
                var room = graph.Rooms[i] = ScriptableObject.CreateInstance<RoomNode>();
                room.name = RoomNames[i];
                room.Zone = i < 2 || room.name == "Yard" ? downtown : harbor;
                room.GameMode = RoomNames[i] == "Highway" ? GameMode.Driving : GameMode.Free;
                room.DiscoveredItemID = ItemID(room.name == "Yard" ? YardRoomItem : FirstRoomItem + i);
                SceneManager.RegisterScene(room.name, () => BuildRoom(room));
            }
            for (int i = 0; i + 2 < RoomNames.Length; i++)
                Link(graph.Rooms[i], graph.Rooms[i + 1]);
            // The Yard lies west of the Plaza.
            Link(graph.Rooms[4], graph.Rooms[0]);
            graph.StartNode = graph.Rooms[0].Doors[0];
            graph.DendyTeleportDoor = graph.Rooms[3].Doors[0];
            Resources.Register("Data/DoorGraph", graph);

            alleyBattle = WorldItem(AlleyBattleID, "Alley", "Battle");
            docksTotem = WorldItem(DocksTotemID, "Docks", "BattleTotem");
            // The Yard's turrets stand on its west wall and shoot east.
            turret = Projectiles.Turret(Projectiles.Bullet(), 3f);
            turret.Direction = Vector2.right;
            turret.OffsetX = 0.5f;
            turret.DamageType = DamageType.NoFriendlyFire;

            SceneManager.RegisterScene("RoomSelect", BuildRoomSelect);
        }

        private static Zone NewZone(string name, FloorSurface.FloorType floor)
        {
            var zone = ScriptableObject.CreateInstance<Zone>();
            zone.name = name;
            zone.AudioKey = name;
            zone.SoundBanks.Add(name);
            zone.FloorSurface = floor;
            return zone;
        }

        /// <summary>The east door of the west room and the west door of the east room lead to each other.</summary>
        private static void Link(RoomNode west, RoomNode east)
        {
            var a = ScriptableObject.CreateInstance<DoorNode>();
            var b = ScriptableObject.CreateInstance<DoorNode>();
            a.name = west.name + " East";
            b.name = east.name + " West";
            a.Room = west;
            b.Room = east;
            a.Target = b;
            b.Target = a;
            west.Doors.Add(a);
            east.Doors.Add(b);
        }

        private static void BuildRoom(RoomNode room)
        {
            var root = new GameObject(room.name);
            root.AddComponent<WorldCustomizer>();
            root.AddComponent<DepthSorter>();
            root.AddComponent<Bootstrapper>();
            foreach (var node in room.Doors)
            {
                float side = node.name.EndsWith("East") ? 1f : -1f;
                var go = Child(root.transform, "Door" + (side > 0 ? "East" : "West"), side * DoorX, 0f);
                go.layer = LayerMask.NameToLayer("HeroTrigger");
                var box = go.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(1f, 8f);
                var door = go.AddComponent<Door>();
                door.Node = node;
                door.LocalOutsideLocation = new Vector2(side * 1.5f, 0f);
                door.LocalInsideLocation = new Vector2(-side * 2f, 0f);
            }
            foreach (var content in RoomContent)
                content(room.name, root.transform);
            // Battles last, so they wake after the room's "Enemies" pool and spawn from it.
            if (room.GameMode == GameMode.Driving)
                DrivingScene.BuildRoom(root.transform);
            WorldContent(room.name, root.transform);
        }

        private static GameObject Child(Transform parent, string name, float x, float y)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        /// <summary>The world object prefab standing for a persisted scene object, at its item's resource path.</summary>
        private static SimpleItem WorldItem(UnityGuid id, string room, string name)
        {
            var item = Engine.NewPrefab(name).AddComponent<SimpleItem>();
            item.ConcreteData.ItemID = id;
            item.ConcreteData.MaxAmount = 1;
            item.ConcreteData.ResourcePath = "Prefabs/Items/WorldObjects/" + room + "/" + name;
            Resources.Register(item.ConcreteData.ResourcePath, item.gameObject);
            return item;
        }

        private static void WorldContent(string room, Transform root)
        {
            if (room == "Alley")
            {
                // Walking into the middle of the alley starts it; the doors lock and two barriers rise.
                var battle = NewBattle(root, "Battle", alleyBattle);
                var box = battle.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(2f, 8f);
                battle.ArrowOnComplete = GoArrow.Direction.Right;
                foreach (float x in new[] { -6.5f, 6.5f })
                {
                    var edge = Child(battle.transform, "Barrier", x, 0f).AddComponent<EdgeCollider2D>();
                    edge.points = new[] { new Vector2(0f, -4f), new Vector2(0f, 4f) };
                    EnemyAI.NavObstacle(edge.transform, 1f, 8f);
                    edge.gameObject.AddComponent<BattleBarrier>();
                }
            }
            else if (room == "Docks")
            {
                // Hitting the totem starts its battle; once won, the totem drops its reward (its own item).
                var battle = NewBattle(root, "TotemBattle", null);
                var totem = Child(root, "BattleTotem", 0f, 0f);
                var collider = totem.AddComponent<BoxCollider2D>();
                collider.size = new Vector2(1f, 1f);
                totem.AddComponent<Persistable>().Node = docksTotem;
                var sprite = Child(totem.transform, "Sprite", 0f, 0f);
                sprite.AddComponent<AnimationTriggerHandler>();
                var deactivating = new AnimationClip { name = "Deactivating", length = 1f };
                deactivating.AddEvent(new AnimationEvent { functionName = "Trigger", stringParameter = "SpawnReward", time = 0.5f });
                deactivating.AddEvent(new AnimationEvent { functionName = "Trigger", stringParameter = "DisableWorldCollision", time = 0.6f });
                var animator = sprite.AddComponent<Animator>();
                animator.runtimeAnimatorController = new RuntimeAnimatorController
                {
                    animationClips = new[] { Clip("Inactive"), Clip("Activating"), deactivating, Clip("Defeated"), Clip("Disabled") },
                };
                var battleTotem = totem.AddComponent<BattleTotem>();
                battleTotem.Battle = battle;
                battleTotem.Animator = animator;
                battleTotem.WorldCollider = collider;
                // Its rewards: three coins and a health drop, bouncing out of it.
                foreach (var drop in new[] { "CoinDrop", "CoinDrop", "CoinDrop", "HealthDrop" })
                    battleTotem.Rewards.Add(Resources.Load<GameObject>("Prefabs/Pickups/" + drop));

                // Walking up into the north-west corner starts a Brute and a Rider; between its rolls the Rider rides its
                // line along the north side.
                var path = Child(root, "RiderPath", 0f, 0f).AddComponent<RiderPath>();
                path.Type = RiderPath.MoveType.BackAndForth;
                path.Points = new[] { new Vector2(-7f, 2.5f), new Vector2(-1f, 2.5f) };
                path.PauseDuration = 0.5f;
                EnemyAI.RiderLine.path = path;
                var pier = NewBattle(root, "PierBattle", null, 2, "Brute", "Rider");
                SpawnAt(pier, -2f, 2.5f);
                pier.transform.localPosition = new Vector3(-5f, 3f, 0f);
                var pierTrigger = pier.gameObject.AddComponent<BoxCollider2D>();
                pierTrigger.isTrigger = true;
                pierTrigger.size = new Vector2(2f, 2f);

                // The bosses, one after another, BoxMax (the final boss, hurt by super attacks only) last; the tree of the
                // signal in the north-east corner starts them once the hero stands on it. The doors stay open.
                var bosses = NewBattle(root, "BossBattle", null, 1, "BossDarrell", "BossShannon", "BossBoxMax");
                bosses.LockDoors = false;
                SpawnAt(bosses, 3f, 3f);
                var signal = Child(root, "BossSignal", 5f, 3f);
                signal.layer = LayerMask.NameToLayer("HeroTrigger");
                var area = signal.AddComponent<BoxCollider2D>();
                area.isTrigger = true;
                area.size = new Vector2(2f, 2f);
                var tree = signal.AddComponent<BehaviourTree>();
                tree.primeNode = new BTSequencer(
                    new BTCondition(new ContainsPoint { Collider = area, Point = Gameplay.Instance != null ? Gameplay.Instance.Hero.transform : null }),
                    new BTAction(new StartBattle { Battle = new BBGameObject { value = bosses.gameObject } }));
                signal.AddComponent<BehaviourTreeOwner>().BT = tree;
                // The points BoxMax teleports to (one on screen and away from the hero).
                var teleport = Child(root, "TeleportPoints", 0f, 0f);
                foreach (var (tx, ty) in new[] { (-6f, 1f), (0f, -2f), (6f, 1f) })
                    Child(teleport.transform, "TeleportPoint", tx, ty).AddComponent<AILocation>();
                EnemyAI.TeleportPoints.AILocationsParent.value = teleport;
            }
            else if (room == "Yard")
            {
                // Coming in through the door starts a battle (the doors lock); walking across the middle starts an
                // endless one that starts over once two of its three enemies are down (the doors stay open).
                var battle = NewBattle(root, "YardBattle", null);
                battle.AutoStart = true;
                SpawnAt(battle, 4f, 0f);
                var endless = NewBattle(root, "EndlessBattle", null, 2, "Grunt", "Agile", "Grunt");
                endless.Infinite = true;
                endless.CompletionWeight = 1;
                endless.LockDoors = false;
                var box = endless.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(1f, 8f);
                // Two turrets on the west wall; their bullets destroy themselves once they burst.
                foreach (float y in new[] { 2.5f, -2.5f })
                    UnityEngine.Object.Instantiate(turret.gameObject, root).transform.localPosition = new Vector3(-8.5f, y, 0f);
            }
        }

        private static AnimationClip Clip(string name) => new AnimationClip { name = name, length = 1f, isLooping = true };

        /// <summary>
        /// A battle of these enemies (by default a Grunt and an Agile), each due 1 s after the one before, in a group of at
        /// most maxAlive alive; it is done when all are dead. Its room's four spawners (x ±4) come with the first battle.
        /// Kept in the zone inventory when it has an item.
        /// </summary>
        private static Battle NewBattle(Transform root, string name, Item item, int maxAlive = 1, params string[] kinds)
        {
            var go = Child(root, name, 0f, 0f);
            go.layer = LayerMask.NameToLayer("HeroTrigger");
            var persistable = go.AddComponent<Persistable>();
            persistable.Node = item;
            persistable.InventoryType = InventoryType.Zone;
            var battle = go.AddComponent<Battle>();
            battle.AutoStart = false;
            battle.LockDoors = true;
            battle.BattleGroups.Add(new Battle.BattleGroup { Name = "Thugs", MaxAlive = maxAlive, TokenCount = 1 });
            if (kinds.Length == 0) kinds = new[] { "Grunt", "Agile" };
            for (int i = 0; i < kinds.Length; i++)
            {
                var prefab = Enemies.Prefab(kinds[i]);
                // Read by battles only: each kind counts one towards CompletionWeight.
                prefab.GetComponent<Enemy>().BattleWeight = 1;
                battle.Combatants.Add(new Battle.Combatant { Prefab = prefab, Delay = i });
            }
            if (root.GetComponentInChildren<Spawner>() == null)
                foreach (var (sx, sy) in new[] { (-4f, -1f), (-4f, 1f), (4f, -1f), (4f, 1f) })
                    Child(root, "Spawner", sx, sy).AddComponent<Spawner>();
            return battle;
        }

        /// <summary>Has the battle's enemies come out of a spawner of their own there, which the other battles leave alone.</summary>
        private static void SpawnAt(Battle battle, float x, float y)
        {
            var spawner = Child(battle.transform.parent, "Spawner", x, y).AddComponent<Spawner>();
            spawner.Reserved = true;
            foreach (var combatant in battle.Combatants)
                combatant.Location = spawner;
        }

        /// <summary>The "RoomSelect" overlay: one button per room of the door graph, made by RoomSelect itself.</summary>
        private static void BuildRoomSelect()
        {
            var root = new GameObject("RoomSelect", typeof(RectTransform));
            var panel = new GameObject("Panel", typeof(RectTransform));
            panel.transform.SetParent(root.transform, false);
            var overlay = root.AddComponent<RoomSelect>();
            overlay.CurrentSceneName = "RoomSelect";
            overlay.Panel = panel;
        }
    }
}
