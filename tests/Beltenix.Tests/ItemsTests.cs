/*
 * Plays a started game scene to test pick-ups, consumables, shop transactions, quests, NPC talk,
 * heart pieces and drop counters. The helpers teleport the hero onto an object, press UI buttons
 * or simulate a punch, then run a few frames so triggers, input and UI can react. Waits with a
 * time limit are done through RunUntil. Assertions read the hero profile's inventory, the
 * navigator's room and zone inventories, the top of the UI stack and the logged errors. Items.Id
 * and the item constants name entries of the shipped database.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using BELTENIX.Items.Pickups;
using BELTENIX.Quests;
using BELTENIX.Saves;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Pick-ups, consumables, transactions, the shop, quests and NPCs, from the start.</summary>
    public class ItemsTests : GameTest
    {
        /// <summary>
        /// Every hero-inventory helper goes through this live profile, so each test must call
        /// StartGame before using them.
        /// </summary>
        private static Inventory HeroInventory => Gameplay.Instance.Hero.HeroProfile.Inventory;

        private static int Held(int id) => HeroInventory[Items.Id(id)];

        /// <summary>
        /// Sets the held amount rather than adding to it, so Give(id, 0) removes the item.
        /// </summary>
        private static void Give(int id, int amount) => HeroInventory[Items.Id(id)] = amount;

        /// <summary>
        /// The name of the topmost UI screen, or null when no screen is open.
        /// </summary>
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        /// <summary>The hero put on the object (in its trigger), a few frames run.</summary>
        private static void Touch(string name)
        {
            Gameplay.Instance.Hero.transform.position = Program.Find(name).transform.position;
            // Three frames give the physics trigger time to fire and the pick-up time to finish.
            Frames(3);
        }

        private static void Click(string name)
        {
            Program.Find(name).GetComponent<Button>().Press();
            // Two frames let the button's handlers run and the UI update.
            Frames(2);
        }

        /// <summary>The hero one unit right of the NPC (facing it: the hero came in walking left), then a punch.</summary>
        private static void PunchAt(string npc)
        {
            Gameplay.Instance.Hero.transform.position = Program.Find(npc).transform.position + Vector3.right;
            Frames(1);
            // The button is held for exactly one frame, then released, so a single punch lands.
            Input.SetButton("J", true);
            Frames(1);
            Input.SetButton("J", false);
            Frames(3);
        }

        private static void GoTo(string room)
        {
            var navigator = Gameplay.Instance.Navigator;
            bool arrived = false;
            System.Action done = () => arrived = true;
            navigator.DoorExitFinished += done;
            // Leaves through the first door of the named room and waits up to 10 seconds for
            // DoorExitFinished.
            navigator.ExitDoor(Gameplay.Instance.Hero, DoorGraph.Instance.Rooms.First(r => r.name == room).Doors[0]);
            RunUntil(() => arrived, 10f, room);
            // The handler is removed so later door exits cannot touch this call's local flag.
            navigator.DoorExitFinished -= done;
        }

        /// <summary>
        /// Quests are database items: the quest asset is loaded from the resource path of the item
        /// with that id.
        /// </summary>
        private static Quest QuestOf(int id) => Resources.Load<Quest>(ItemDatabase.Instance.GetItem(Items.Id(id)).ResourcePath);

        [Fact]
        public void PickupsFillTheirInventoriesAndAKeptOneStaysTaken()
        {
            var hero = StartGame();
            // Coins and LooseChange together add up to 5 held. The 3 counted in the room inventory
            // and the keycard counted in the zone inventory show which pick-ups are remembered at
            // which scope.
            Touch("Coins");
            Touch("LooseChange");
            Touch("HeartPiece");
            Touch("Keycard");
            Assert.Equal(5, Held(Items.Coins));
            Assert.Equal(1, Held(Items.HeartPiece));
            Assert.Equal(3, Gameplay.Instance.Navigator.RoomInventory[Items.Id(Items.Coins)]);
            Assert.Equal(1, Gameplay.Instance.Navigator.ZoneInventory[Items.Id(Items.Keycard)]);
            // Dismisses the new-item panel that the pick-ups opened before the room change.
            Click("NewItemPanel");

            GoTo("Alley");
            GoTo("Plaza");
            // After leaving and coming back, the coins pick-up is present again while the heart
            // piece stays taken.
            Assert.NotNull(GameObject.Find("Coins"));
            Assert.Null(GameObject.Find("HeartPiece"));

            // A bouncing drop cannot be taken before it lands.
            var drop = Object.Instantiate(Resources.Load<Bouncer>("Prefabs/Pickups/CoinDrop"), hero.transform.position, Quaternion.identity);
            Frames(10);
            Assert.Equal(5, Held(Items.Coins));
            // Landing is detected when the Bouncer component disables itself.
            RunUntil(() => !drop.enabled, 3f, "landed");
            Touch("Pickup");
            Assert.Equal(6, Held(Items.Coins));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void ConsumablesHealFillSuperAndReviveAndAreUsedUp()
        {
            var hero = StartGame();
            Give(Items.HealthConsumable, 1);
            Give(Items.SuperConsumable, 1);
            Give(Items.ReviveConsumable, 1);
            Give(8, 1); // a super tank to fill
            hero.Health.Hurt(5);
            Click("HealthConsumableButton");
            Click("SuperConsumableButton");
            // Hurt by 5, then healed by the health consumable, the hero ends at 11.
            Assert.Equal(11, hero.Health.Value);
            Assert.True(hero.Super.IsFull());

            hero.Hurt(null, 100, DamageType.None, ImpactSound.None, forceHurt: true);
            // The forced 100 damage kills the hero. The revive consumable brings them back at full
            // health, in the same room and in the Idle state.
            RunUntil(() => !hero.IsDead() && Status.StateName(hero) == "Idle", 5f, "revived");
            Assert.Equal(hero.Health.MaxValue, hero.Health.Value);
            Assert.Equal("Plaza", Gameplay.Instance.Navigator.CurrentRoom.name);
            // The sum is 0 only if all three consumables were used up.
            Assert.Equal(0, Held(Items.HealthConsumable) + Held(Items.SuperConsumable) + Held(Items.ReviveConsumable));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void ConsumablesAreRefusedWhereTheyWouldBeWasted()
        {
            var hero = StartGame();
            var health = Resources.Load<Consumable>("Prefabs/Items/Consumables/HealthConsumable");
            var super = Resources.Load<Consumable>("Prefabs/Items/Consumables/SuperConsumable");
            // Each refusal below returns false and keeps the item. The causes are: none held,
            // health already full, and the meter full after FillTanks.
            Assert.False(health.Use(hero)); // none held
            Give(Items.HealthConsumable, 1);
            Give(Items.SuperConsumable, 1);
            Assert.False(health.Use(hero)); // full health
            // A refused health consumable posts its failure sound.
            Assert.True(AkSoundEngine.WasPosted("Consumable_Health_Fail"));
            Give(8, 1);
            hero.Super.FillTanks(1f);
            Assert.False(super.Use(hero)); // full meter
            Assert.Equal(1, Held(Items.HealthConsumable));
            Assert.Equal(1, Held(Items.SuperConsumable));
        }

        [Fact]
        public void TransactionsMoveCostsAndRewardsOnlyWhenPaid()
        {
            var hero = StartGame();
            var shop = GameObject.Find("Shopkeeper").transform;
            var sale = shop.Find("HealthConsumable").GetComponent<Transaction>();
            Give(Items.Coins, 9);
            // The health consumable costs 10, so 9 coins cannot buy it, and a refused Buy moves
            // nothing.
            Assert.False(sale.CanBuy(HeroInventory));
            Assert.False(sale.Buy(HeroInventory));
            Assert.Equal(9, Held(Items.Coins));
            Assert.Equal(0, Held(Items.HealthConsumable));
            Give(Items.Coins, 10);
            Assert.True(sale.Buy(HeroInventory));
            Assert.Equal(0, Held(Items.Coins));
            Assert.Equal(1, Held(Items.HealthConsumable));
            // A purchase also counts toward the ConsumablesObtained statistic.
            Assert.Equal(1, hero.HeroProfile.Statistics[Statistic.ConsumablesObtained]);

            // The refill: 10 coins buy min(10 / 3, 12 - 7) = 3 health for 9 coins, worked out a frame after the change.
            var refill = shop.Find("HeartRefill").GetComponent<Transaction>();
            // The earlier sale left 0 coins, so the refill cannot be bought yet.
            Assert.False(refill.CanBuy(HeroInventory));
            Give(Items.Coins, 10);
            hero.Health.Hurt(5);
            // Two frames allow for the refill being worked out one frame after the health change,
            // before Buy is called.
            Frames(2);
            Assert.True(refill.Buy(HeroInventory));
            Assert.Equal(1, Held(Items.Coins));
            // 7 health plus the 3 bought gives 10, and 10 coins minus the 9 paid leaves 1.
            Assert.Equal(10, hero.Health.Value);
        }

        [Fact]
        public void TransactionsRespectCapsRequirementsAndOwnership()
        {
            StartGame();
            var sale = GameObject.Find("Shopkeeper").transform.Find("ReviveConsumable").GetComponent<Transaction>();
            Give(Items.Coins, 99);
            Give(Items.ReviveConsumable, 2); // max 3: one more fits
            Assert.True(sale.CanBuy(HeroInventory));
            Give(Items.ReviveConsumable, 3);
            Assert.False(sale.CanBuy(HeroInventory));
            // An unmet requirement (the keycard is not held) stops the shop from offering the sale
            // at all, not just from completing it.
            sale.Requirements[ItemDatabase.Instance.GetItem(Items.Id(Items.Keycard))] = 1;
            Assert.False(sale.CanShopSell(HeroInventory));
            sale.Requirements.Clear();
            sale.HideIfPurchased = true;
            // With HideIfPurchased set and 3 copies held, the sale is hidden. Setting the amount
            // to 0 shows it again.
            Assert.False(sale.CanShopSell(HeroInventory));
            Give(Items.ReviveConsumable, 0);
            Assert.True(sale.CanShopSell(HeroInventory));
        }

        [Fact]
        public void TheShopkeeperSellsAndTheCollectorSellsCollectibles()
        {
            var hero = StartGame();
            Give(Items.Coins, 60);
            PunchAt("Shopkeeper");
            RunUntil(() => Top == "Shop", 2f, "shop");
            Frames(2);
            var row = Program.Find("BuyHealthConsumable").transform.parent;
            // The row shows the 10-coin cost and the 0 copies held. The held count changes to 1
            // after the purchase, leaving 50 of the 60 coins.
            Assert.Equal("10", row.Find("Cost/Amount").GetComponent<Text>().text);
            Assert.Equal("0", row.Find("ForSale/Amount").GetComponent<Text>().text);
            Click("BuyHealthConsumable");
            Assert.Equal("1", row.Find("ForSale/Amount").GetComponent<Text>().text);
            Assert.Equal(50, Held(Items.Coins));

            Click("WatchAd");
            // When no ad can be shown, a prompt with a Yes button appears instead. Answering it
            // leaves the Shop on top of the UI stack.
            RunUntil(() => GameObject.Find("YesButton") != null, 2f, "no ad");
            Click("YesButton");
            Assert.Equal("Shop", Top);
            Click("CloseShop");
            Assert.Null(Top);

            PunchAt("Collector");
            RunUntil(() => Top == "CollectibleShop", 2f, "collectible shop");
            Frames(2);
            Click("BuyWalletUpgrade2");
            Assert.Equal(1, Held(Items.WalletUpgrade2));
            // The wallet upgrade takes all 50 remaining coins. The row is then marked as acquired
            // and the next upgrade's button cannot be pressed.
            Assert.Equal(0, Held(Items.Coins));
            Assert.True(Program.Find("WalletUpgrade2").transform.Find("Acquired").gameObject.activeSelf);
            Assert.False(Program.Find("BuyWalletUpgrade3").GetComponent<Button>().interactable);
            Assert.Empty(LoggedErrors());
        }

        /// <summary>A quest's tree goes on once its start banner is done.</summary>
        private static void StartBannerDone()
        {
            Frames(1);
            // Waits up to 3 seconds for the TitleBar to leave the HUD, with one frame on each side
            // so the quest tree can advance.
            RunUntil(() => Gameplay.Instance.Hud.GetComponentInChildren<BELTENIX.UI.Hud.TitleBar>() == null, 3f, "start banner");
            Frames(1);
        }

        [Fact]
        public void AQuestIsOfferedCountsItsEventsAndPaysItsRewards()
        {
            var hero = StartGame();
            // Holding the giver's intro item skips the character intro, so the punch goes straight
            // to the quest offer.
            Give(Items.QuestGiverIntro, 1);
            PunchAt("QuestGiver");
            RunUntil(() => Top == "QuestDetails", 2f, "offer");
            Frames(2);
            Assert.Equal("Char_Name_Shannon", Program.Find("GiverName").GetComponent<LocalizeText>().Key);
            Assert.Equal("20", Program.Find("Reward1").transform.Find("Amount").GetComponent<Text>().text);
            Click("DeclineQuest");
            // Declining leaves no active quest, and the giver offers the quest again on the next
            // punch.
            Assert.Null(QuestController.ActiveQuest);
            PunchAt("QuestGiver");
            RunUntil(() => Top == "QuestDetails", 2f, "offer again");
            Click("AcceptQuest");
            Assert.Equal(QuestOf(Items.Quest01), QuestController.ActiveQuest);
            StartBannerDone();
            // Accepting puts the one package the quest targets into the quest target inventory.
            Assert.Equal(1, Gameplay.Instance.QuestTargetInventory[Items.Id(Items.Package)]);

            // A grunt beaten (Entity.Remove reports it) drops the package, which goes to the quest's inventory.
            Frames(2);
            Gameplay.Instance.Quests.NotifyProgress(hero, QuestEventType.Destroy, "Grunt");
            RunUntil(() => GameObject.Find("QuestItem(Clone)") != null && !GameObject.Find("QuestItem(Clone)").GetComponent<Bouncer>().enabled, 3f, "package landed");
            Touch("Pickup");
            // While the quest runs, the picked-up package goes to the QuestKeep inventory, not to
            // the hero.
            Assert.Equal(1, Gameplay.Instance.GetInventory(InventoryType.QuestKeep)[Items.Id(Items.Package)]);
            Assert.Equal(0, Held(Items.Package));
            Gameplay.Instance.Quests.NotifyProgress(hero, QuestEventType.FillCharge, "ChargeGate");

            // Punching the giver again once both events are reported completes the quest. The hero
            // then gets the quest item, the 20-coin and health-consumable rewards, and the package
            // moved out of quest keeping.
            PunchAt("QuestGiver");
            RunUntil(() => QuestController.ActiveQuest == null, 3f, "quest done");
            Assert.Equal(1, Held(Items.Quest01));
            Assert.Equal(20, Held(Items.Coins));
            Assert.Equal(1, Held(Items.HealthConsumable));
            Assert.Equal(1, Held(Items.Package));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void QuestsEndOnAbortDeathAndTimeWithTheirReason()
        {
            var hero = StartGame();
            Give(Items.Quest01, 1);
            var quests = Gameplay.Instance.Quests;
            var quest = QuestOf(Items.Quest02);

            quests.StartQuest(quest);
            Frames(2);
            Click("PauseButton");
            Click("CurrentQuestButton");
            Click("AbortQuest");
            RunUntil(() => QuestController.ActiveQuest == null, 2f, "aborted");
            // Aborting from the pause menu's current-quest screen ends the quest with the Aborted
            // reason key.
            Assert.Equal("Failure_Reason_Aborted", quests.StatusKey);
            RunUntil(() => Top == null, 3f, "menus closed");

            quests.StartQuest(quest);
            Frames(2);
            hero.Hurt(null, 100, DamageType.None, ImpactSound.None, forceHurt: true);
            RunUntil(() => QuestController.ActiveQuest == null, 5f, "died");
            // Death ends the quest with the MCDeath reason. The next step waits up to 10 seconds
            // for the hero to be alive, out of any transition and with no menus open.
            Assert.Equal("Failure_Reason_MCDeath", quests.StatusKey);
            RunUntil(() => !hero.IsDead() && hero.TransitionState == Hero.TransitionType.None && Top == null, 10f, "back");

            bool? success = null;
            quests.StartQuest(quest);
            // The handler is attached after StartQuest because ActiveQuestRuntime belongs to the
            // quest just started.
            QuestController.ActiveQuestRuntime.QuestEnded += (ok, status) => success = ok;
            // Two punches are reported but do not meet the quest's goal, so it ends by timing out
            // within 6 seconds. It reports failure and pays neither its quest item nor the super
            // consumable.
            for (int i = 0; i < 2; i++) quests.NotifyProgress(hero, QuestEventType.SuccessfulMove, "Punch");
            RunUntil(() => success != null, 6f, "time out");
            Assert.False(success);
            Assert.Equal(0, Held(Items.Quest02));
            Assert.Equal(0, Held(Items.SuperConsumable));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void AQuestItemLeftByAnAbortedQuestGoesToTheHero()
        {
            var hero = StartGame();
            var quests = Gameplay.Instance.Quests;
            quests.StartQuest(QuestOf(Items.Quest01));
            StartBannerDone();
            quests.NotifyProgress(hero, QuestEventType.Destroy, "Grunt");
            // The package is on the ground, landed but not yet picked up, when the quest is
            // aborted.
            RunUntil(() => GameObject.Find("QuestItem(Clone)") != null && !GameObject.Find("QuestItem(Clone)").GetComponent<Bouncer>().enabled, 3f, "package landed");
            Click("PauseButton");
            Click("CurrentQuestButton");
            Click("AbortQuest");
            RunUntil(() => QuestController.ActiveQuest == null && Top == null, 3f, "aborted");
            Touch("Pickup");
            // With no quest running, the leftover package goes into the hero's own inventory.
            Assert.Equal(1, Held(Items.Package));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void QuestConditionsAndTheQuestMarkFollowTheActiveQuest()
        {
            StartGame();
            // The exclamation mark on the giver is shown while a quest can be offered.
            var mark = GameObject.Find("QuestGiver").transform.Find("Exclamation(Clone)").gameObject;
            Assert.True(mark.activeSelf);
            var quest = new QuestCondition { Requirement = QuestCondition.ConditionType.CurrentQuestIs, ItemOrQuestID = Items.Id(Items.Quest01) };
            // With no ItemOrQuestID, CurrentQuestIs is met only while no quest is active.
            var none = new QuestCondition { Requirement = QuestCondition.ConditionType.CurrentQuestIs };
            var keycard = new QuestCondition { Requirement = QuestCondition.ConditionType.InventoryContains, ItemOrQuestID = Items.Id(Items.Keycard) };
            var otherwise = new QuestCondition { Requirement = QuestCondition.ConditionType.Else, Invert = true };
            Assert.False(quest.IsRequirementMet());
            Assert.True(none.IsRequirementMet());
            Assert.False(keycard.IsRequirementMet());
            Assert.False(otherwise.IsRequirementMet());
            Gameplay.Instance.Quests.StartQuest(QuestOf(Items.Quest01));
            // The keycard is placed in the zone inventory, and that is enough for the
            // InventoryContains condition to be met.
            Gameplay.Instance.Navigator.ZoneInventory[Items.Id(Items.Keycard)] = 1;
            Assert.True(quest.IsRequirementMet());
            Assert.False(none.IsRequirementMet());
            Assert.True(keycard.IsRequirementMet());
            // Starting a quest hides the giver's mark.
            Assert.False(mark.activeSelf);
        }

        [Fact]
        public void TheNewItemNoticeShowsForTheFirstCopyOnly()
        {
            StartGame();
            // The hero already holds one keycard before touching this one. The zone inventory
            // still records the pick-up, but the new-item panel stays hidden.
            Give(Items.Keycard, 1);
            Touch("Keycard");
            Assert.Equal(1, Gameplay.Instance.Navigator.ZoneInventory[Items.Id(Items.Keycard)]);
            Assert.False(Gameplay.Instance.Hud.NewItemPanel.gameObject.activeSelf);
        }

        [Fact]
        public void NpcsTalkIntroduceThemselvesOnceAndRewardOnce()
        {
            var hero = StartGame();
            // With both quest items held, punching the giver leads to its intro and dialogue, not
            // to a quest offer.
            Give(Items.Quest01, 1);
            Give(Items.Quest02, 1);
            PunchAt("QuestGiver");
            RunUntil(() => Top == "CharacterIntro", 2f, "intro");
            // Showing the intro grants the QuestGiverIntro item. That item is why the second punch
            // below opens no intro screen and goes straight to dialogue.
            Assert.Equal(1, Held(Items.QuestGiverIntro));
            Click("CloseIntro");
            var dialogue = Gameplay.Instance.Hud.Dialogue;
            Assert.Equal("Dialogue_QuestGiver_1", dialogue.Text.Key);
            Assert.True(GameObject.Find("QuestGiver").transform.Find("Sprite").localScale.x > 0f); // turned to the hero
            Click("Dialogue");
            Assert.Equal("Dialogue_QuestGiver_2", dialogue.Text.Key);
            Click("Dialogue");
            // Each click advances one line of dialogue. After the second line, the dialogue
            // closes.
            Assert.False(dialogue.IsActive());
            PunchAt("QuestGiver");
            Assert.Null(Top);
            Assert.True(dialogue.IsActive());
            Click("Dialogue");
            Click("Dialogue");

            PunchAt("RewardGiver");
            RunUntil(() => Top == "RewardDetails", 2f, "reward");
            Click("CloseReward");
            // Closing the reward screen clears the giver's mark. The second punch opens nothing,
            // and the coins and Reward01 are held only once.
            Assert.False(GameObject.Find("RewardGiver").transform.Find("Exclamation(Clone)").gameObject.activeSelf);
            PunchAt("RewardGiver");
            Assert.Null(Top);
            Assert.Equal(20, Held(Items.Coins));
            Assert.Equal(1, Held(Items.Reward01));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void FourHeartPiecesBecomeFourHeroHeartContainers()
        {
            var hero = StartGame();
            Give(Items.HeartPiece, 3);
            // Three held pieces plus the touched one make four. The test waits up to 5 seconds for
            // the pieces to be converted.
            Touch("HeartPiece");
            RunUntil(() => Held(Items.HeartPiece) == 0, 5f, "converted");
            // After conversion, the container count, maximum health and current health all read
            // 16.
            Assert.Equal(16, Held(Items.HeroHeartContainer));
            Assert.Equal(16, hero.Health.MaxValue);
            Assert.Equal(16, hero.Health.Value);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void DropsCountDownEveryMatchingRowAndDropOncePerCall()
        {
            StartGame();
            var table = DropTable.Instance;
            // The coin row is found by comparing its ID bytes, as a Guid, with Items.DropRowID.
            var coins = table.Rows.First(r => new System.Guid(r.ID) == Items.DropRowID);
            // A counter range of 1 to 1 means this row is always redrawn to 1 after it drops.
            var second = new DropTableRow { MinCounter = 1, MaxCounter = 1 };
            second.Cells.Add(new DropTableCell());
            second.Cells[0].Prefabs.Add(Resources.Load<GameObject>("Prefabs/Pickups/CoinDrop"));
            table.Rows.Add(second);
            var mask = new DropMask();
            mask.SetRowInMask(coins, true);
            mask.SetRowInMask(second, true);
            var drops = SaveSystem.Instance.CurrentSaveProfile.DropManager;
            // With both counters at 1, one call brings both to 0. Each row counts down, but only
            // one drop is spawned per call.
            drops.GetCounter(coins).Counter = 1;
            drops.GetCounter(second).Counter = 1;

            drops.DropFromMask(mask, Vector2.zero);
            Assert.Single(Object.FindObjectsOfType<Bouncer>());
            Assert.Equal(0, drops.GetCounter(second).Counter); // counted, but the first row's drop took the call
            Assert.InRange(drops.GetCounter(coins).Counter, 1, 2); // drawn again after the drop
            // Now the coin counter is 2, so one call brings it to 1, while the second row, at 0,
            // drops and is redrawn to 1. That makes 2 Bouncers in the scene in total.
            drops.GetCounter(coins).Counter = 2;
            drops.DropFromMask(mask, Vector2.zero);
            Assert.Equal(2, Object.FindObjectsOfType<Bouncer>().Length);
            Assert.Equal(1, drops.GetCounter(coins).Counter);
            Assert.Equal(1, drops.GetCounter(second).Counter);
        }
    }
}
