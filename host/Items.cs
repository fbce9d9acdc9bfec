/*
 * Registers the host's item content at start-up. It reads the item database, makes a prefab for
 * each kept item, adds consumable, reward and quest behaviour, builds the pick-up prefabs and a
 * drop table row, and registers factories for the overlay scenes. Items are named by small ints
 * that Id turns into UnityGuids and Data resolves against the static database field.
 * RegisterItemPrefabs must therefore run first, because every later step calls Data or Prefab and
 * quests load the start NPC it registers. Register also sets the HeroTrigger collision layers and
 * adds a room callback that builds the Plaza or places the pieces of other rooms.
 */
using System;
using System.Linq;
using System.Reflection;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using BELTENIX.Items.Pickups;
using BELTENIX.Quests;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using BELTENIX.World;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.DialogueTrees;
using NodeCanvas.Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Items area: the item prefabs of the database (moves and boosts aside), the pick-ups and the drop table, the Plaza's
    /// pick-ups and NPCs (quest giver, reward giver, shopkeeper, collector), and the overlay scenes they push.
    /// Buttons for `click name`:
    ///   Shop: BuyHealthConsumable, BuySuperConsumable, BuyReviveConsumable, BuyHeartRefill (one per row), WatchAd, CloseShop
    ///   CollectibleShop: BuyWalletUpgrade2, BuyWalletUpgrade3, CloseCollectibleShop
    ///   QuestDetails: AcceptQuest, DeclineQuest (start mode); ResumeQuest, AbortQuest (abort mode, from the pause menu)
    ///   CharacterIntro: CloseIntro    RewardDetails: CloseReward
    /// Plaza objects: QuestGiver, RewardGiver, Shopkeeper, Collector; pick-ups Coins, Health, HeartPiece and SuperTank (kept),
    /// Keycard (zone, kept in the zone), LooseChange (room). Quest01 (beat a grunt, take the Package it drops at DropPoint, charge
    /// the Alley's generator, back to the QuestGiver; a following cart brought to DropPoint in the Plaza is delivered there),
    /// then Quest02 (three punches that land within 5 s on the grunt it sends). Each starts with the quest banner.
    /// Pieces (kept): heart pieces in the Plaza, the Alley and twice in the Docks, super tank pieces twice in the Alley and twice
    /// in the Docks (four of a kind make a container). Drops blink out after 4 s and go at 7 s.
    /// </summary>
    public static class Items
    {
        /// <summary>
        /// The int fills the Guid's first field and the other fields are zero, so a given number
        /// always maps to the same ID.
        /// </summary>
        public static UnityGuid Id(int n) => UnityGuid.FromGuid(new Guid(n, 0, 0, new byte[8]));

        /// <summary>
        /// Each constant is an item number for Id, which Data and Prefab look up in the loaded
        /// database.
        /// </summary>
        public const int Coins = 1, WalletUpgrade2 = 2, WalletUpgrade3 = 3, HeroHeartContainer = 4, Health = 5, HeartPiece = 6,
            HealthConsumable = 25, SuperConsumable = 26, ReviveConsumable = 27, Quest01 = 32, Quest02 = 33,
            QuestGiverIntro = 39, Reward01 = 40, Keycard = 41, PlazaHeartPiece = 50, Package = 51, PlazaKeycard = 52, PlazaSuperTank = 53;
        private const int SuperTankPiece = 9, SuperTank = 10, ChargeGate = 48;

        /// <summary>The drop table's only row: enemies whose DropMask holds this ID drop coins (or health).</summary>
        public static readonly Guid DropRowID = new Guid("d0000001-0000-0000-0000-000000000000");

        /// <summary>
        /// Positions in room coordinates. DropPoint is shared by the quest's spawn point and the
        /// Plaza's DropOff.
        /// </summary>
        public static readonly Vector2 QuestGiverAt = new Vector2(-3f, 0f), RewardGiverAt = new Vector2(-6f, 0f),
            ShopkeeperAt = new Vector2(3f, 0f), CollectorAt = new Vector2(5.5f, 0f), DropPoint = new Vector2(0f, -2.5f);

        /// <summary>Plaza pick-ups: the pick-up prefab placed (under its own name), and where.</summary>
        private static readonly (string name, Vector2 at)[] PlazaPickups =
        {
            ("Coins", new Vector2(-2f, -1.5f)), ("Health", new Vector2(-1f, -1.5f)), ("HeartPiece", new Vector2(1f, -1.5f)),
            ("Keycard", new Vector2(2f, -1.5f)), ("LooseChange", new Vector2(4f, -1.5f)), ("SuperTank", new Vector2(-7f, -3f)),
        };

        /// <summary>The pieces beyond the Plaza, off the way from door to door: the pick-up placed (its name less a 2), where, and its world item (kept).</summary>
        private static readonly (string room, string name, Vector2 at, int id)[] Pieces =
        {
            ("Alley", "HeartPiece", new Vector2(5f, 2.5f), 0x36), ("Alley", "SuperTankPiece", new Vector2(5f, -2.5f), 0x37),
            ("Alley", "SuperTankPiece2", new Vector2(7f, 2.5f), 0x38), ("Docks", "HeartPiece", new Vector2(-6f, 2.5f), 0x39),
            ("Docks", "HeartPiece2", new Vector2(6f, -2.5f), 0x3a), ("Docks", "SuperTankPiece", new Vector2(-6f, -2.5f), 0x3b),
            ("Docks", "SuperTankPiece2", new Vector2(6f, 2.5f), 0x3c),
        };

        /// <summary>
        /// The order matters. Item prefabs come first, pick-ups and quests load them, and the room
        /// callback runs later when rooms are filled.
        /// </summary>
        public static void Register()
        {
            // The project's collision matrix: pick-ups, doors, battle areas and the other hero triggers meet the hero's
            // feet (and, driving, the pick-ups' own layer) only.
            int heroTrigger = LayerMask.NameToLayer("HeroTrigger");
            // The loop visits all 32 layers and ignores collisions with HeroTrigger except for the
            // Hero and PickupCollider layers. For example, the layer named "Hero" gets false and
            // keeps colliding, while HeroTrigger itself gets true.
            for (int layer = 0; layer < 32; layer++)
                Physics2D.IgnoreLayerCollision(heroTrigger, layer, LayerMask.LayerToName(layer) != "Hero" && LayerMask.LayerToName(layer) != "PickupCollider");
            RegisterItemPrefabs();
            RegisterPickups();
            RegisterQuests();
            RegisterOverlays();
            // The Plaza gets its full build. Any other room gets only the pieces listed for it in
            // Pieces.
            Scenes.RoomContent.Add((room, root) => { if (room == "Plaza") BuildPlaza(root); else PlacePieces(room, root); });
        }

        #region Item prefabs

        /// <summary>
        /// Loads the prefab registered at the item's ResourcePath by RegisterItemPrefabs.
        /// </summary>
        private static GameObject Prefab(int id) => Resources.Load<GameObject>(Data(id).ResourcePath);

        private static ItemData Data(int id) => database.GetItem(Id(id));

        /// <summary>
        /// Null until RegisterItemPrefabs reads the database, so Data and Prefab can only be used
        /// after that.
        /// </summary>
        private static ItemDatabase database;

        /// <summary>
        /// Each pair sets that item's amount through the inventory's indexer, in the order given.
        /// </summary>
        private static Inventory Inv(params (int id, int amount)[] entries)
        {
            var inventory = new Inventory();
            foreach (var (id, amount) in entries) inventory[Data(id)] = amount;
            return inventory;
        }

        /// <summary>One prefab per item of the shipped database at its ResourcePath, its Item holding that item's data.</summary>
        private static void RegisterItemPrefabs()
        {
            // The database is read from the streaming-assets file "itemdb".
            database = ItemDatabase.ReadDatabase(GameUtil.StreamingAssetPath("itemdb"));
            foreach (var data in database.GetItemsOfType<ItemData>())
            {
                string path = data.ResourcePath;
                // Skips moves, boosts and rooms. World objects are also skipped unless they sit
                // under /WorldObjects/Plaza/ or their path contains "Piece"; a /WorldObjects/ path
                // containing "Piece" is kept.
                if (path.Contains("/Moves/") || path.Contains("/Boosts/") || path.Contains("/Rooms/")
                    || (path.Contains("/WorldObjects/") && !path.Contains("/WorldObjects/Plaza/") && !path.Contains("Piece")))
                    continue;
                // The prefab takes the file name of the path, and the UI keys below are built from
                // that name.
                var go = Engine.NewPrefab(System.IO.Path.GetFileName(path));
                // The item component is chosen by the data's runtime type, first match wins, with
                // SimpleItem as the fallback.
                Type itemType = data is WalletItemData ? typeof(WalletItem) : data is ContainerItemData ? typeof(ContainerItem)
                    : data is QuestItemData ? typeof(QuestItem) : data is NewItemData ? typeof(NewItem) : typeof(SimpleItem);
                var item = (Item)go.AddComponent(itemType);
                // The direct base class of each chosen type must declare a non-public instance
                // field named data. Otherwise GetField returns null and no data can be set.
                itemType.BaseType.GetField("data", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(item, data);
                var ui = go.AddComponent<UIInfo>();
                ui.NameKey = "Item_" + go.name;
                ui.DescriptionKey = "Item_" + go.name + "_Description";
                ui.Icon = Scenes.BlankSprite(go.name + "Icon", 64, 64);
                // Quantities are shown for wallet items, consumables and quest items; only quest
                // items are flagged IsQuestItem.
                ui.ShowQuantity = data is WalletItemData || path.Contains("/Consumables/") || path.Contains("/QuestItems/");
                ui.IsQuestItem = path.Contains("/QuestItems/");
                // A NewItemInfo is present only if adding the item component brought one along.
                // When absent, this block is skipped.
                var info = go.GetComponent<NewItemInfo>();
                if (info != null)
                {
                    info.Picture = ui.Icon;
                    info.DescriptionKey = ui.DescriptionKey;
                    info.SoundKey = "NewItem_" + go.name;
                }
                // Registering at the database's own path is what lets Prefab(id) find this object
                // later.
                Resources.Register(path, go);
            }

            // HealAmount is 4 and FillAmount is 1; the revive item gets a plain Consumable with
            // neither set.
            var health = Prefab(HealthConsumable).AddComponent<HealthConsumable>();
            health.HealAmount = 4;
            var super = Prefab(SuperConsumable).AddComponent<SuperConsumable>();
            super.FillAmount = 1f;
            var revive = Prefab(ReviveConsumable).AddComponent<Consumable>();
            // All three consumables share the pick-up particle effect and get sound keys such as
            // "Consumable_Health".
            foreach (var (consumable, key) in new (Consumable, string)[] { (health, "Health"), (super, "Super"), (revive, "Revive") })
            {
                consumable.UseSoundKey = "Consumable_" + key;
                consumable.UseEffect = Resources.Load<ParticleSystem>("Prefabs/Effects/PickUpEffect");
            }

            var reward = Prefab(Reward01).AddComponent<Reward>();
            // The reward gives 20 coins and one health consumable.
            reward.RewardItems = Inv((Coins, 20), (HealthConsumable, 1));

            // The quest giver as a world object: quests name it as their start NPC, QuestDetails shows its portrait and name.
            var worldNpc = Engine.NewPrefab("QuestGiver").AddComponent<WorldNpc>();
            // The NPC's name key is the same one the Plaza quest giver uses.
            worldNpc.EntityInfo = new EntityInfo { Portrait = Scenes.BlankSprite("QuestGiverPortrait"), NameKey = EntityNameKey.Char_Name_Shannon };
            // First throws if the door graph has no room named Plaza.
            worldNpc.Room = Resources.Load<DoorGraph>("Data/DoorGraph").Rooms.First(r => r.name == "Plaza");
            // The NPC is registered under Quest01's StartNpcPath, which RegisterQuests and
            // BuildPlaza both load from.
            Resources.Register(((QuestItemData)Data(Quest01)).StartNpcPath, worldNpc.gameObject);
        }

        private static void RegisterQuests()
        {
            // The NPC loaded here is the one RegisterItemPrefabs registered, so this must run
            // after it.
            var worldNpc = Resources.Load<WorldNpc>(((QuestItemData)Data(Quest01)).StartNpcPath);
            // The drop point template is placed at DropPoint and used as the spawn position of
            // Quest01's package.
            var dropPoint = Engine.NewPrefab("DropPoint");
            dropPoint.transform.position = DropPoint;
            // Quest01 has no time limit, so its steps run as a plain sequence. The charge step is
            // a selector: if the hero already holds the ChargeGate item the Holds check passes and
            // the selector succeeds without waiting, otherwise it waits for a FillCharge event.
            // The last condition waits on an event from the quest-giving NPC.
            BuildQuest(Quest01, "Quest01", 0f, Inv((Coins, 20), (HealthConsumable, 1)),
                new BTAction(new PlayTitleBar { TitleType = TitleBarType.Start, Arrow = GoArrow.Direction.Right }),
                new BTAction(new SetObjectiveInventory { Inventory = Inv((Package, 1)) }),
                new BTAction(new UpdateQuestGoal { NewQuestGoalKey = new NodeCanvas.Variables.BBString { value = "Quest01_Goal_Beat" } }),
                new BTAction(new QuestEventListener { QuestEventType = QuestEventType.Destroy, Key = "Grunt" }),
                new BTAction(new SpawnPickup
                {
                    overrideAgent = Resources.Load<Bouncer>("Prefabs/Pickups/QuestItem"),
                    SpawnPosition = new NodeCanvas.Variables.BBGameObject { value = dropPoint }, BounceDirection = Vector2.right,
                }),
                // The Alley's generator charged (or charged already: its world item held).
                new BTAction(new UpdateQuestGoal { NewQuestGoalKey = new NodeCanvas.Variables.BBString { value = "Quest01_Goal_Charge" } }),
                new BTSelector(new BTCondition(new Holds { ItemID = Id(ChargeGate) }),
                    new BTAction(new QuestEventListener { QuestEventType = QuestEventType.FillCharge, Key = "ChargeGate" })),
                new BTAction(new UpdateQuestGoal { NewQuestGoalKey = new NodeCanvas.Variables.BBString { value = "Quest01_Goal_Return" } }),
                new BTAction(new SetQuestNpcs { TurnInNpc = worldNpc, EventNpc = worldNpc }),
                new BTCondition(new NodeCanvas.Conditions.NpcEventListener { Npc = worldNpc }, true));
            // Quest02, timed: three punches that land within 5 seconds, the banner's time included; a grunt comes to be punched.
            BuildQuest(Quest02, "Quest02", 5f, Inv((SuperConsumable, 2)),
                new BTAction(new PlayTitleBar { TitleType = TitleBarType.Start }),
                new BTAction(new UpdateQuestGoal { NewQuestGoalKey = new NodeCanvas.Variables.BBString { value = "Quest02_Goal" } }),
                new BTAction(new SpawnEnemy { overrideAgent = Enemies.Prefab("Grunt").transform, Position = QuestGiverAt + new Vector2(2f, 0f) }),
                new BTRepeater(new BTAction(new QuestEventListener { QuestEventType = QuestEventType.SuccessfulMove, Key = "Punch" }), 3));
        }

        /// <summary>The quest prefab's tree: its steps in sequence, all under a time-out when it has a time limit.</summary>
        private static void BuildQuest(int id, string name, float timeLimit, Inventory rewards, params NodeCanvas.Node[] steps)
        {
            // The quest component goes on the item's own prefab, and the title and goal keys are
            // built from the name, for example "Quest02_Title".
            var go = Prefab(id);
            var quest = go.AddComponent<Quest>();
            quest.TitleKey = name + "_Title";
            quest.GoalKey = name + "_Goal";
            quest.PromisedRewardsInventory = rewards;
            // A time limit of 5 wraps the sequence in a BTTimeOut that writes the time left to
            // "TimeRemaining". A limit of 0 leaves the sequencer as the root.
            NodeCanvas.Node root = new BTSequencer(steps);
            if (timeLimit > 0f)
                root = new BTTimeOut { TimerLength = timeLimit, TimeRemainingOutput = new NodeCanvas.Variables.BBFloat { dataName = "TimeRemaining" }, decoratedNode = root };
            // The BehaviourTree must already be on the quest prefab; it is not added here.
            go.GetComponent<BehaviourTree>().primeNode = root;
        }

        /// <summary>Host glue, as the quests' graphs would: the NPC the quest is turned in to and an NPC it has the hero speak to.</summary>
        private class SetQuestNpcs : ActionTask
        {
            /// <summary>
            /// TurnInNpc replaces the quest system's current value, while EventNpc is appended to
            /// its list.
            /// </summary>
            public WorldNpc TurnInNpc, EventNpc;

            protected override void OnExecute()
            {
                // Every execution adds EventNpc to the list again.
                Gameplay.Instance.Quests.TurnInNpc = TurnInNpc;
                Gameplay.Instance.Quests.EventNpcs.Add(EventNpc);
                // Overhead symbols are refreshed after both NPCs are set, so they reflect the new
                // assignments.
                QuestController.UpdateOverheadSymbols();
                // The action succeeds at once, and the quest's sequence moves on in the same pass.
                EndAction(true);
            }
        }

        /// <summary>Host glue, as the quests' graphs would: true while the hero holds the item.</summary>
        private class Holds : ConditionTask
        {
            public UnityGuid ItemID;

            /// <summary>
            /// True when the merged inventory holds more than zero of the item.
            /// </summary>
            protected override bool OnCheck() => Gameplay.Instance.MergedInventory[ItemID] > 0;
        }

        #endregion

        #region Pick-ups and drops

        /// <summary>
        /// A pick-up prefab: a trigger that puts its inventory into the given one. A bouncing drop hops away from where it
        /// appears and can be taken once it lands (its trigger is the child the Bouncer shows then).
        /// </summary>
        private static GameObject PickupPrefab(string name, InventoryType type, bool bouncing, params (int id, int amount)[] items)
        {
            // The whole pick-up is built inside a prefab scope and registered under
            // Prefabs/Pickups/ with its name.
            using (Engine.PrefabScope())
            {
                var root = new GameObject(name);
                // A non-bouncing pick-up is its own trigger.
                var trigger = root;
                if (bouncing)
                {
                    // For a bouncing drop, the sprite, collider and Pickup sit on the child, which
                    // the Bouncer enables after the bounce.
                    trigger = new GameObject("Pickup");
                    trigger.transform.SetParent(root.transform, false);
                    var bouncer = root.AddComponent<Bouncer>();
                    bouncer.SoundKey = "Pickup_Bounce";
                    bouncer.EnableAfterBounce = trigger;
                }
                trigger.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, 40, 40);
                // On HeroTrigger, and by Register's collision settings, only the Hero and
                // PickupCollider layers reach this trigger.
                trigger.layer = LayerMask.NameToLayer("HeroTrigger");
                var box = trigger.AddComponent<BoxCollider2D>();
                box.size = new Vector2(0.4f, 0.4f);
                box.isTrigger = true;
                var pickup = trigger.AddComponent<Pickup>();
                pickup.InventoryType = type;
                pickup.Inventory = Inv(items);
                // Cleanup points at the root, so taking a drop's child removes the whole drop.
                pickup.Cleanup = root;
                pickup.AudioKey = "Pickup_" + name;
                Resources.Register("Prefabs/Pickups/" + name, root);
                return root;
            }
        }

        private static void RegisterPickups()
        {
            // Coins give 5, Health gives 4 and each piece or tank gives 1, all permanent. Keycard
            // is kept per zone, LooseChange gives 3 coins per room, and the bouncing QuestItem
            // carries the Package.
            PickupPrefab("Coins", InventoryType.Permanent, false, (Coins, 5));
            PickupPrefab("Health", InventoryType.Permanent, false, (Health, 4));
            PickupPrefab("HeartPiece", InventoryType.Permanent, false, (HeartPiece, 1));
            PickupPrefab("SuperTank", InventoryType.Permanent, false, (SuperTank, 1));
            PickupPrefab("SuperTankPiece", InventoryType.Permanent, false, (SuperTankPiece, 1));
            PickupPrefab("Keycard", InventoryType.Zone, false, (Keycard, 1));
            PickupPrefab("LooseChange", InventoryType.Room, false, (Coins, 3));
            PickupPrefab("QuestItem", InventoryType.QuestKeep, true, (Package, 1));
            var coinDrop = PickupPrefab("CoinDrop", InventoryType.Permanent, true, (Coins, 1));
            var healthDrop = PickupPrefab("HealthDrop", InventoryType.Permanent, true, (Health, 4));
            // Drops left lying blink, then go.
            coinDrop.AddComponent<BlinkOut>();
            healthDrop.AddComponent<BlinkOut>();

            // Every one to two kills of an enemy marked with this row drops three coins to one health.
            var table = Resources.Load<DropTable>(DropTable.DROP_TABLE_RESOURCE_PATH);
            // A table is created and registered only when none exists at the drop-table path; an
            // existing table just gains the row.
            if (table == null)
                Resources.Register(DropTable.DROP_TABLE_RESOURCE_PATH, table = ScriptableObject.CreateInstance<DropTable>());
            // The counter range is 1 to 2, and the row's ID is the byte form of DropRowID, which
            // enemy drop masks refer to.
            var row = new DropTableRow { Name = "Coins", MinCounter = 1, MaxCounter = 2, ID = DropRowID.ToByteArray() };
            // With weights 3 and 1, the coin drop has 3 of the 4 shares and the health drop has 1.
            row.Cells.Add(new DropTableCell { Weight = 3 });
            row.Cells[0].Prefabs.Add(coinDrop);
            row.Cells.Add(new DropTableCell { Weight = 1 });
            row.Cells[1].Prefabs.Add(healthDrop);
            table.Rows.Add(row);
        }

        #endregion

        #region Plaza

        /// <summary>Host output, on the Gameplay object: each change of what the hero holds (health aside), quest events, quest start and end.</summary>
        private class ItemsLog : MonoBehaviour
        {
            /// <summary>
            /// The last active quest this log saw. It is null until a quest starts.
            /// </summary>
            private Quest quest;
            private Gameplay gameplay;

            /// <summary>
            /// Both subscriptions are removed again in OnDestroy.
            /// </summary>
            void Start()
            {
                gameplay = GetComponent<Gameplay>();
                gameplay.MergedInventory.Changed += Log;
                gameplay.Quests.OnProgress += Progress;
            }

            void OnDestroy()
            {
                gameplay.MergedInventory.Changed -= Log;
                gameplay.Quests.OnProgress -= Progress;
            }

            void Update()
            {
                // Logs only when the active quest differs from the one last seen.
                if (QuestController.ActiveQuest == quest) return;
                string status = gameplay.Quests.StatusKey;
                // If none was being tracked, the new quest's start is logged. Otherwise the old
                // quest's end is logged with the status key when there is one. A direct switch
                // from one quest to another logs only the end.
                Debug.Log(quest == null ? "quest " + QuestController.ActiveQuest.name + " started"
                    : "quest " + quest.name + " ended" + (status != null ? " (" + status + ")" : ""));
                quest = QuestController.ActiveQuest;
            }

            private static void Log(Inventory inventory, ItemData item, int amount, InventoryChangedType type)
            {
                // The Health item is left out of the log.
                if (item.ItemID != Id(Health)) // the status line shows it
                    Debug.Log("item " + System.IO.Path.GetFileName(item.ResourcePath) + " = " + amount);
            }

            private static void Progress(object sender, QuestProgressEventArgs e) => Debug.Log("quest event " + e.QuestType + " " + e.Key);
        }

        private static void BuildPlaza(Transform room)
        {
            // Adds the log to the Gameplay object once; later Plaza builds find it already there.
            if (Gameplay.Instance != null && Gameplay.Instance.GetComponent<ItemsLog>() == null)
                Gameplay.Instance.gameObject.AddComponent<ItemsLog>();
            foreach (var (name, at) in PlazaPickups)
            {
                // Instantiating at the position and then parenting with worldPositionStays true
                // keeps the world placement.
                var go = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Pickups/" + name), at, Quaternion.identity);
                // Renaming drops Unity's "(Clone)" suffix, so room.Find(name) below finds the
                // object.
                go.name = name;
                go.transform.SetParent(room, true);
            }
            foreach (var (name, id, type) in new[] { ("HeartPiece", PlazaHeartPiece, InventoryType.Permanent), ("SuperTank", PlazaSuperTank, InventoryType.Permanent), ("Keycard", PlazaKeycard, InventoryType.Zone) })
            {
                // Transform.Find looks only at direct children, which the pick-ups placed above
                // are. Each Persistable is tied to its world item prefab so that a taken pick-up
                // stays taken.
                var kept = room.Find(name).gameObject.AddComponent<Persistable>();
                kept.Node = Prefab(id).GetComponent<Item>();
                kept.InventoryType = type;
            }

            var giver = Npc<QuestGiver>(room, "QuestGiver", QuestGiverAt, EntityNameKey.Char_Name_Shannon);
            // The giver's Node is the world NPC that Quest01 names as its start NPC.
            giver.Node = Resources.Load<WorldNpc>(((QuestItemData)Data(Quest01)).StartNpcPath);
            giver.IntroItemID = Id(QuestGiverIntro);
            // PortraitPngLoaderPath matches the path the CharacterIntro overlay's PngLoader reads.
            giver.CharacterIntroInfo = new CharacterIntroInfo
            {
                PortraitPngLoaderPath = "Portraits/QuestGiver.png", CharacterNameColor = Color.yellow,
                CharacterNameKey = EntityNameKey.Char_Name_Shannon, SpeciesKey = "Intro_QuestGiver_Species", AgeKey = "Intro_QuestGiver_Age",
                OccupationKey = "Intro_QuestGiver_Occupation", DescriptionKey = "Intro_QuestGiver_Description",
                FunFactKey = "Intro_QuestGiver_FunFact", SpeechBubbleKey = "Intro_QuestGiver_Speech",
            };
            // Its dialogue when it has no quest to give: two lines.
            var lines = giver.gameObject.AddComponent<BeltenixDialogueTree>();
            // The second statement is a child of the first, so the two lines play in order. Both
            // lines reuse the giver's portrait.
            var first = new BeltenixStatementNode { Name = EntityNameKey.Char_Name_Shannon, TextKey = "Dialogue_QuestGiver_1", Portrait = giver.EntityInfo.Portrait };
            first.AddChild(new BeltenixStatementNode { Name = EntityNameKey.Char_Name_Shannon, TextKey = "Dialogue_QuestGiver_2", Portrait = giver.EntityInfo.Portrait });
            lines.primeNode = first;
            giver.DialogueTree = giver.gameObject.AddComponent<BehaviourTree>();
            giver.DialogueTree.primeNode = new BTDialogue(lines);

            var rewardGiver = Npc<RewardGiver>(room, "RewardGiver", RewardGiverAt, EntityNameKey.Char_Name_BoxMax);
            // Its only reward is Reward01's Reward component.
            rewardGiver.Rewards = new[] { Prefab(Reward01).GetComponent<Reward>() };

            // The ShopOpener is expected on the same object as the Shopkeeper; it is not added
            // here.
            var shop = Npc<Shopkeeper>(room, "Shopkeeper", ShopkeeperAt, EntityNameKey.Char_Name_Darrel).GetComponent<ShopOpener>();
            shop.ShopNameKey = "Shop_Name";
            shop.ShowAdPanel = true;
            // The four rows are child objects of the shop. Health, super and revive consumables
            // cost 10, 15 and 20 coins.
            shop.ItemsForSale = new[]
            {
                Sale(shop, "HealthConsumable", Inv((Coins, 10)), Inv((HealthConsumable, 1))),
                Sale(shop, "SuperConsumable", Inv((Coins, 15)), Inv((SuperConsumable, 1))),
                Sale(shop, "ReviveConsumable", Inv((Coins, 20)), Inv((ReviveConsumable, 1))),
                HeartRefill(shop),
            };

            // The collector opens the CollectibleShop scene, whose rows are built in that scene's
            // factory.
            var collector = Npc<Shopkeeper>(room, "Collector", CollectorAt, EntityNameKey.Char_Name_Rider).GetComponent<ShopOpener>();
            collector.ShopSceneName = "CollectibleShop";
            collector.ShopNameKey = "CollectibleShop_Name";

            var dropOff = new GameObject("DropOff").AddComponent<DropOff>();
            // Parenting happens before the position is set, so DropOff lands exactly at DropPoint
            // in world space.
            dropOff.transform.SetParent(room, false);
            dropOff.transform.position = DropPoint;
        }

        private static void PlacePieces(string room, Transform root)
        {
            // TrimEnd('2') turns "SuperTankPiece2" into the prefab name "SuperTankPiece". The
            // instance keeps the full name, so two pieces of a kind in one room stay distinct.
            foreach (var (inRoom, name, at, id) in Pieces.Where(p => p.room == room))
            {
                var go = Object.Instantiate(Resources.Load<GameObject>("Prefabs/Pickups/" + name.TrimEnd('2')), at, Quaternion.identity);
                go.name = name;
                go.transform.SetParent(root, true);
                go.AddComponent<Persistable>().Node = Prefab(id).GetComponent<Item>();
            }
        }

        /// <summary>
        /// Quest01's drop-off point, as the quest's graph would: the dolly cart following the hero that comes within 1.5 of it
        /// is sent to it (FollowHeroPlatform.ArriveAt), arrives and is delivered. Host output: "cart delivered".
        /// </summary>
        private class DropOff : MonoBehaviour
        {
            /// <summary>
            /// The cart last told to arrive here, kept until its delivery is logged.
            /// </summary>
            private FollowHeroPlatform sent;

            void Update()
            {
                // Only the first cart that FindObjectOfType returns is checked each frame.
                var cart = FindObjectOfType<FollowHeroPlatform>();
                if (cart == null) return;
                // A following cart at a distance of 1.2 is sent; one at 2 is not. While it is
                // still Following within range, it is sent again every frame.
                if (cart.CurrentState == FollowHeroPlatform.State.Following && Vector2.Distance(cart.transform.position, transform.position) <= 1.5f)
                {
                    sent = cart;
                    cart.ArriveAt(transform.position);
                }
                else if (cart == sent && cart.CurrentState != FollowHeroPlatform.State.Arriving)
                {
                    // Logged once, when the sent cart has left the Arriving state, and then sent
                    // is cleared.
                    Debug.Log("cart delivered");
                    sent = null;
                }
            }
        }

        private static T Npc<T>(Transform room, string name, Vector2 at, EntityNameKey nameKey) where T : Npc
        {
            // The world position is set after parenting, so the NPC stands exactly at the given
            // point.
            var go = new GameObject(name);
            go.transform.SetParent(room, false);
            go.transform.position = at;
            // The sprite is a 60 by 120 blank child with an AnimationTriggerHandler. The NPC moves
            // it through SpriteTransform.
            var sprite = new GameObject("Sprite", typeof(AnimationTriggerHandler));
            sprite.transform.SetParent(go.transform, false);
            sprite.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, 60, 120);
            var npc = go.AddComponent<T>();
            npc.SpriteTransform = sprite.transform;
            npc.SoundPrefix = name;
            npc.EntityInfo = new EntityInfo { Portrait = Scenes.BlankSprite(name + "Portrait"), NameKey = nameKey };
            return npc;
        }

        /// <summary>
        /// Each sale becomes a child of the shop. Its object name later names its buy button.
        /// </summary>
        private static Transaction Sale(ShopOpener shop, string name, Inventory costs, Inventory rewards)
        {
            var go = new GameObject(name);
            go.transform.SetParent(shop.transform, false);
            var sale = go.AddComponent<Transaction>();
            sale.BuySound = "Shop_Buy";
            sale.Costs = costs;
            sale.Rewards = rewards;
            return sale;
        }

        /// <summary>
        /// The refill row uses a HealthRefillTransaction wired to the hero's heart, heart container
        /// and coin IDs.
        /// </summary>
        private static Transaction HeartRefill(ShopOpener shop)
        {
            var go = new GameObject("HeartRefill");
            go.transform.SetParent(shop.transform, false);
            var refill = go.AddComponent<HealthRefillTransaction>();
            refill.BuySound = "Shop_Buy";
            refill.HeroHeartID = Id(Health);
            refill.HeroHeartContainerID = Id(HeroHeartContainer);
            refill.CoinsID = Id(Coins);
            return refill;
        }

        #endregion

        #region Overlay scenes

        private static GameObject Ui(string name, Transform parent, params Type[] components)
        {
            // The RectTransform is always the first component, followed by any requested ones.
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// The overlay labels use "Kimberley". A null key leaves the LocalizeText's key as it is.
        /// </summary>
        private static LocalizeText Label(string name, Transform parent, string key = null)
        {
            var text = Ui(name, parent).AddComponent<Text>();
            text.font = new Font("Kimberley");
            var label = text.gameObject.AddComponent<LocalizeText>();
            if (key != null) label.Key = key;
            return label;
        }

        private static Button UiButton(string name, Transform parent, UnityEngine.Events.UnityAction onClick = null)
        {
            // The button's targetGraphic is not set here.
            var button = Ui(name, parent, typeof(Image), typeof(Button)).GetComponent<Button>();
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        /// <summary>
        /// The panel has an Icon image and an Amount text, with no UIInfo set.
        /// </summary>
        private static ItemPanel Panel(string name, Transform parent)
        {
            var panel = Ui(name, parent).AddComponent<ItemPanel>();
            panel.Icon = Ui("Icon", panel.transform, typeof(Image)).GetComponent<Image>();
            panel.AmountLabel = Ui("Amount", panel.transform, typeof(Text)).GetComponent<Text>();
            return panel;
        }

        /// <summary>
        /// The overlay's CurrentSceneName is always the scene name it is registered under.
        /// </summary>
        private static T Overlay<T>(string scene) where T : UIOverlay
        {
            var overlay = new GameObject(scene, typeof(RectTransform)).AddComponent<T>();
            overlay.CurrentSceneName = scene;
            return overlay;
        }

        /// <summary>Names a shop row's buy button after its transaction (Buy + the transaction object's name), for `click`.</summary>
        private class BuyButtonName : MonoBehaviour
        {
            /// <summary>
            /// The renaming runs in Start, once the shop has set the row's Transaction. A row for
            /// the object "HealthConsumable" gets the button name "BuyHealthConsumable", and the
            /// HeartRefill row gets "BuyHeartRefill".
            /// </summary>
            void Start()
            {
                var panel = GetComponent<ShopItemPanel>();
                panel.BuyButton.name = "Buy" + panel.Transaction.name;
            }
        }

        /// <summary>
        /// Each shop row has one item-for-sale panel, one cost panel and one buy button.
        /// </summary>
        private static void FillShopPanel(ShopItemPanel panel, string buyName)
        {
            panel.ItemForSalePanel = Panel("ForSale", panel.transform);
            panel.ItemCostPanels = new[] { Panel("Cost", panel.transform) };
            panel.BuyButton = UiButton(buyName, panel.transform);
        }

        private static void RegisterOverlays()
        {
            // The row and ad panel templates are made once, and every Shop scene build uses them.
            ShopItemPanel row;
            Image adPanel;
            using (Engine.PrefabScope())
            {
                row = new GameObject("ShopItemPanel", typeof(RectTransform)).AddComponent<ShopItemPanel>();
                FillShopPanel(row, "Buy");
                row.gameObject.AddComponent<BuyButtonName>();
                adPanel = new GameObject("AdPanel", typeof(RectTransform)).AddComponent<Image>();
                UiButton("WatchAd", adPanel.transform);
            }
            // The same 100 by 100 texture is registered under both the HD and SD portrait paths.
            var portrait = new Texture2D(100, 100) { name = "QuestGiver" };
            Resources.Register("HD/Portraits/QuestGiver", portrait);
            Resources.Register("SD/Portraits/QuestGiver", portrait);

            // Each scene factory builds its overlay anew every time the scene is loaded.
            SceneManager.RegisterScene("Shop", () =>
            {
                var shop = Overlay<Shop>("Shop");
                shop.ShopNameLabel = Label("Title", shop.transform);
                shop.ScrollablePanel = Ui("Rows", shop.transform);
                shop.PanelPrefab = row;
                shop.AdPanelPrefab = adPanel;
                shop.SoldOutLabel = Label("SoldOut", shop.transform, "Shop_SoldOut").GetComponent<Text>();
                // Watching an ad: request one and show it; with none to be had, a popup says so.
                shop.AdBehaviourTree = Ui("AdTree", shop.transform).AddComponent<BehaviourTree>();
                // The selector first tries to request an ad, waiting until the request is done,
                // and then show it. If that sequence fails, a popup with OK on both buttons is
                // shown instead.
                shop.AdBehaviourTree.primeNode = new BTSelector(
                    new BTSequencer(new BTAction(new RequestAd { WaitUntilDone = true }), new BTAction(new ShowAd { FromShop = true })),
                    new BTAction(new NodeCanvas.Actions.ConfirmationPopup
                    {
                        ConfirmationInfo = new ConfirmationInfo { TitleKey = "Shop_NoAd_Title", MessageKey = "Shop_NoAd", YesKey = "UI.OK", NoKey = "UI.OK" },
                    }));
                UiButton("CloseShop", shop.transform, shop.Close);
            });

            SceneManager.RegisterScene("CollectibleShop", () =>
            {
                var shop = Overlay<CollectibleShop>("CollectibleShop");
                shop.ShopNameLabel = Label("Title", shop.transform);
                shop.ScrollablePanel = Ui("Rows", shop.transform);
                // The wallet upgrades cost 50 and 200 coins, each giving one of the upgrade.
                foreach (var (id, price) in new[] { (WalletUpgrade2, 50), (WalletUpgrade3, 200) })
                {
                    string name = Prefab(id).name;
                    var panel = Ui(name, shop.ScrollablePanel.transform).AddComponent<CollectibleShopItemPanel>();
                    // The Transaction is expected to come with the CollectibleShopItemPanel; it is
                    // not added here.
                    var sale = panel.GetComponent<Transaction>();
                    sale.BuySound = "Shop_Buy";
                    sale.Costs = Inv((Coins, price));
                    sale.Rewards = Inv((id, 1));
                    // These buy buttons are named directly, for example BuyWalletUpgrade2, without
                    // BuyButtonName.
                    FillShopPanel(panel, "Buy" + name);
                    panel.AcquiredPanel = Ui("Acquired", panel.transform, typeof(Image));
                    panel.PanelSpritePurchased = Scenes.BlankSprite("Purchased");
                    panel.PanelSpriteDisabled = Scenes.BlankSprite("Disabled");
                }
                UiButton("CloseCollectibleShop", shop.transform, shop.Close);
            });

            SceneManager.RegisterScene("QuestDetails", () =>
            {
                var details = Overlay<QuestDetails>("QuestDetails");
                details.Title = Label("Title", details.transform);
                details.Goal = Label("Goal", details.transform);
                details.GiverPortrait = Ui("GiverPortrait", details.transform, typeof(Image)).GetComponent<Image>();
                details.GiverName = Label("GiverName", details.transform);
                // Quest details show two reward panels, and the two button groups separate
                // starting a quest from aborting one.
                details.RewardItemPanels = new[] { Panel("Reward1", details.transform), Panel("Reward2", details.transform) };
                details.StartModeButtons = Ui("StartButtons", details.transform).GetComponent<RectTransform>();
                UiButton("AcceptQuest", details.StartModeButtons, details.Accept);
                UiButton("DeclineQuest", details.StartModeButtons, details.Decline);
                details.AbortModeButtons = Ui("AbortButtons", details.transform).GetComponent<RectTransform>();
                // ResumeQuest only closes the overlay.
                UiButton("ResumeQuest", details.AbortModeButtons, details.Close);
                details.AbortButton = UiButton("AbortQuest", details.AbortModeButtons, details.Abort).GetComponent<RectTransform>();
            });

            SceneManager.RegisterScene("CharacterIntro", () =>
            {
                var intro = Overlay<CharacterIntroScreen>("CharacterIntro");
                var loader = Ui("Portrait", intro.transform, typeof(Image)).AddComponent<PngLoader>();
                loader.AssetMode = PngLoader.Mode.Texture;
                loader.TexturePath = "Portraits/QuestGiver.png";
                // The sprite rect covers the full 100 by 100 registered texture, and 100 pixels
                // per unit makes it one unit across.
                loader.SpriteRect = new Rect(0f, 0f, 100f, 100f);
                loader.SpritePivot = new Vector2(0.5f, 0.5f);
                loader.SpritePixelsPerUnit = 100f;
                loader.TextureScaleFactor = 1f;
                intro.PortraitPngLoader = loader;
                intro.CharacterName = Label("Name", intro.transform);
                intro.Species = Label("Species", intro.transform);
                intro.Age = Label("Age", intro.transform);
                intro.Occupation = Label("Occupation", intro.transform);
                intro.Description = Label("Description", intro.transform);
                intro.FunFact = Label("FunFact", intro.transform);
                intro.SpeechBubble = Label("SpeechBubble", intro.transform);
                intro.ShakeContainer = Ui("Card", intro.transform).GetComponent<RectTransform>();
                UiButton("CloseIntro", intro.transform, intro.Close);
            });

            // No class exists for the reward screen: a plain overlay the player closes.
            SceneManager.RegisterScene("RewardDetails", () =>
            {
                // The reward screen is a bare UIOverlay with a title label and a close button.
                var details = Overlay<UIOverlay>("RewardDetails");
                Label("Title", details.transform, "Reward_Title");
                UiButton("CloseReward", details.transform, details.Close);
            });
        }

        #endregion
    }
}
