using System;
using BELTENIX;
using BELTENIX.Battles;
using BELTENIX.Depth;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Sound;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using BELTENIX.World;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The world: the door graph ("Data/DoorGraph"), zone Downtown (Plaza, the start room, and Alley) and zone Harbor
    /// (Docks and the driving room Highway), rooms 20 units wide with a door at each linked end; a battle in Alley, a
    /// battle totem in Docks, and the RoomSelect overlay.
    /// </summary>
    public static partial class Scenes
    {
        public const float DoorX = 9f;

        /// <summary>World items of the item database (world block).</summary>
        public static readonly UnityGuid AlleyBattleID = ItemID(0x2e), DocksTotemID = ItemID(0x2f);
        private static readonly string[] RoomNames = { "Plaza", "Alley", "Docks", "Highway" };
        private const int FirstRoomItem = 0x2a;
        private static SimpleItem alleyBattle, docksTotem;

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
                room.Zone = i < 2 ? downtown : harbor;
                room.GameMode = RoomNames[i] == "Highway" ? GameMode.Driving : GameMode.Free;
                room.DiscoveredItemID = ItemID(FirstRoomItem + i);
                SceneManager.RegisterScene(room.name, () => BuildRoom(room));
            }
            for (int i = 0; i + 1 < RoomNames.Length; i++)
                Link(graph.Rooms[i], graph.Rooms[i + 1]);
            graph.StartNode = graph.Rooms[0].Doors[0];
            graph.DendyTeleportDoor = graph.Rooms[3].Doors[0];
            Resources.Register("Data/DoorGraph", graph);

            alleyBattle = WorldItem(AlleyBattleID, "Alley", "Battle");
            docksTotem = WorldItem(DocksTotemID, "Docks", "BattleTotem");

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
                var bt = totem.AddComponent<BattleTotem>();
                bt.Battle = battle;
                bt.Animator = animator;
                bt.WorldCollider = collider;
                // Its rewards: three coins and a health drop, bouncing out of it.
                foreach (var drop in new[] { "CoinDrop", "CoinDrop", "CoinDrop", "HealthDrop" })
                    bt.Rewards.Add(Resources.Load<GameObject>("Prefabs/Pickups/" + drop));
            }
        }

        private static AnimationClip Clip(string name) => new AnimationClip { name = name, length = 1f, isLooping = true };

        /// <summary>
        /// A battle of two enemies at four spawners (x ±4): a group of at most one alive, the second due 1 s in;
        /// it is done when all are dead. Kept in the zone inventory when it has an item.
        /// </summary>
        private static Battle NewBattle(Transform root, string name, Item item)
        {
            var go = Child(root, name, 0f, 0f);
            go.layer = LayerMask.NameToLayer("HeroTrigger");
            var persistable = go.AddComponent<Persistable>();
            persistable.Node = item;
            persistable.InventoryType = InventoryType.Zone;
            var battle = go.AddComponent<Battle>();
            battle.AutoStart = false;
            battle.LockDoors = true;
            battle.BattleGroups.Add(new Battle.BattleGroup { Name = "Thugs", MaxAlive = 1, TokenCount = 1 });
            foreach (var (kind, delay) in new[] { ("Grunt", 0f), ("Agile", 1f) })
            {
                var prefab = Enemies.Prefab(kind);
                // Read by battles only: each kind counts one towards CompletionWeight.
                prefab.GetComponent<Enemy>().BattleWeight = 1;
                battle.Combatants.Add(new Battle.Combatant { Prefab = prefab, Delay = delay });
            }
            foreach (var (sx, sy) in new[] { (-4f, -1f), (-4f, 1f), (4f, -1f), (4f, 1f) })
                Child(root, "Spawner", sx, sy).AddComponent<Spawner>();
            return battle;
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
