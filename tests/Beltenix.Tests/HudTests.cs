/*
 * Drives the game's HUD, pause and cheats menus, map and dialogue box in a running Game scene, and
 * checks what they show. Each fact starts a new game with Begin, which waits in Settle until the
 * hero is idle and no overlay is up. The helpers then act as a player would: they press buttons,
 * use the back key or move the hero onto pick-ups. They can also change the hero's inventory
 * directly. Time is advanced with Frames, Seconds or RunUntil before each assertion. Top reads the
 * UI stack that menus push and pop, and PauseStack's flags show which pauses are held, so most
 * facts check both after each step.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Quests;
using BELTENIX.Saves;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using BELTENIX.UI.Map;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>The HUD, the pause and cheats menus, and the dialogue box, in the Game scene the host builds.</summary>
    public class HudTests : GameTest
    {
        /// <summary>
        /// Set by Begin. Every helper that reads the hero's inventory or state needs Begin to have
        /// run first.
        /// </summary>
        private Hero hero;

        private static Hud Hud => Gameplay.Instance.Hud;

        private Inventory Profile => hero.HeroProfile.Inventory;

        /// <summary>
        /// Null when nothing is pushed. Settle and several facts rely on this to mean that no menu
        /// is open.
        /// </summary>
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        /// <summary>
        /// Item ids are looked up by index through the host's item list, so the plain numbers used
        /// below name entries only by position.
        /// </summary>
        private static UnityGuid Id(int n) => Host.Items.Id(n);

        /// <summary>A new game, the hero standing in the Plaza.</summary>
        private void Begin()
        {
            hero = StartGame();
            // Settle follows at once, so a fact never starts while the room entry is still
            // running.
            Settle();
        }

        /// <summary>Until the hero stands in the room with no overlay up and pausing allowed.</summary>
        private void Settle()
        {
            // All four conditions must hold in the same frame. The label names this wait if the
            // five-second limit runs out.
            RunUntil(() => hero.TransitionState == Hero.TransitionType.None && Host.Status.StateName(hero) == "Idle"
                && Top == null && Hud.PauseButton.enabled, 5f, "hero in");
        }

        /// <summary>The quest starts as its details screen's Accept starts it; the room is entered again for it.</summary>
        private void StartQuest(int id)
        {
            Gameplay.Instance.Quests.StartQuest(Resources.Load<Quest>(ItemDatabase.Instance.GetItem(Id(id)).ResourcePath));
            // Two frames let the quest start take effect before Settle waits for the hero to stand
            // in the re-entered room.
            Frames(2);
            Settle();
        }

        /// <summary>The device back key, held one frame.</summary>
        private static void Back()
        {
            // Key down and key up are a frame apart, so the press is seen exactly once. The frame
            // after release also lets a second Back count as a new press.
            Input.SetKey(KeyCode.Escape, true);
            Frames(1);
            Input.SetKey(KeyCode.Escape, false);
            Frames(1);
        }

        /// <summary>
        /// Presses the named button and gives its handlers one frame. Callers that expect
        /// animations wait longer themselves.
        /// </summary>
        private static void Click(string name)
        {
            Host.Program.Find(name).GetComponent<Button>().Press();
            Frames(1);
        }

        private static T Find<T>(string name) where T : Component => Host.Program.Find(name).GetComponent<T>();

        private static string Label(string name) => Find<Text>(name).text;

        /// <summary>
        /// Gives one fill value per container, in hierarchy order, so a hero with three full
        /// containers reads [1, 1, 1].
        /// </summary>
        private static float[] Fills(HealthBar bar)
            => bar.GetComponentsInChildren<HealthContainer>().Select(c => c.Fill.fillAmount).ToArray();

        /// <summary>The hero walks (is put) onto the Plaza pick-up of that name.</summary>
        private void PickUp(string name)
        {
            // The hero is moved straight onto the pick-up, and three frames give it time to be
            // collected.
            hero.transform.position = GameObject.Find(name).transform.position;
            Frames(3);
        }

        [Fact]
        public void HealthBarFollowsHero_FlashesRedOnHit_EnemyBarShowsLastEnemyHit()
        {
            Begin();
            Assert.Equal(new[] { 1f, 1f, 1f }, Fills(Hud.HealthBar));

            // The grunt's behaviour tree is off so it stays put and never hits back. Two frames
            // let it initialise before it is hit.
            var enemy = Object.Instantiate(Host.Enemies.Prefab("Grunt"), new Vector3(-8f, -4f, 0f), Quaternion.identity).GetComponent<Enemy>();
            enemy.IsBehaviourTreeEnabled = false;
            Frames(2);
            // Five damage from full leaves the fills at [1, 0.75, 0]. That fits containers of four
            // points: 12 - 5 = 7 = 4 + 3 + 0. The flash jumps to 0.5 at once and has faded to 0 a
            // little over a second later.
            hero.Hurt(enemy.gameObject, 5, DamageType.None, ImpactSound.None);
            Assert.Equal(new[] { 1f, 0.75f, 0f }, Fills(Hud.HealthBar));
            Assert.Equal(0.5f, Hud.RedFlashes.alpha, 2);
            Seconds(1.1f);
            Assert.Equal(0f, Hud.RedFlashes.alpha, 2);

            int max = enemy.Health.MaxValue;
            // Being hurt by the hero makes this grunt the enemy bar's target.
            enemy.Hurt(hero.gameObject, 2, DamageType.None, ImpactSound.None, Hero.AttackType.Punch);
            Frames(1);
            var bar = Hud.EnemyHealthBar;
            Assert.Equal(1f, bar.GetComponent<CanvasGroup>().alpha);
            // The bar's value drops at once to the new ratio, (max - 2) / max. The white fill
            // still shows the health before the hit and reaches the same ratio only about a second
            // later. After 2.5 s more, the whole bar has faded out.
            Assert.Equal((max - 2f) / max, bar.HealthBar.value, 3);
            Assert.Equal(1f, bar.HealthBarWhiteFill.fillAmount, 3);
            Assert.Equal(enemy.EnemyInfo.NameKey.ToString(), bar.NameLabel.Key);
            Seconds(1.1f);
            Assert.Equal((max - 2f) / max, bar.HealthBarWhiteFill.fillAmount, 3);
            Seconds(2.5f);
            Assert.Equal(0f, bar.GetComponent<CanvasGroup>().alpha);
            // Logged errors are joined into the failure message, so a failing run shows what was
            // logged.
            var errors = LoggedErrors();
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }

        /// <summary>Hud.cs:317-349 tint by health ratio; a hit during the slide-in must not stop the corners (3a F1).</summary>
        [Fact]
        public void RedTint_BaseFollowsHealthRatio_AndAHitDuringTheSlideLeavesTheCornersHome()
        {
            Begin();
            // Hiding and waiting lets the HUD deactivate itself. Show then starts the slide-in,
            // and the hit five frames later lands while the corners are still moving.
            Hud.Hide();
            Seconds(1.1f);
            Assert.False(Hud.gameObject.activeSelf);
            Hud.Show();
            Frames(5);
            // The expected alphas fit a flash of 0.5 on top of a resting tint that rises as health
            // falls. After 6 damage the flash reads 0.75 and settles to 0.25. After 3 more it
            // reads 1 and settles to 0.5. In the first fact, 7 health left a resting tint of 0.
            hero.Hurt(hero.gameObject, 6, DamageType.None, ImpactSound.None);
            Assert.Equal(0.75f, Hud.RedFlashes.alpha, 2);
            Seconds(1.1f);
            Assert.Equal(0.25f, Hud.RedFlashes.alpha, 2);
            // Both corners back at zero offsets show that the slide finished despite the hit.
            Assert.Equal(Vector2.zero, Hud.TopLeft.offsetMin);
            Assert.Equal(Vector2.zero, Hud.BottomRight.offsetMax);
            hero.Hurt(hero.gameObject, 3, DamageType.None, ImpactSound.None);
            Assert.Equal(1f, Hud.RedFlashes.alpha, 2);
            Seconds(1.1f);
            Assert.Equal(0.5f, Hud.RedFlashes.alpha, 2);
        }

        /// <summary>EnemyHealthBar.cs:62: the white pre-damage fill of one enemy is not carried to the next (3a F2).</summary>
        [Fact]
        public void EnemyBar_ANewTargetStartsItsOwnWhiteFill()
        {
            Begin();
            var a = Object.Instantiate(Host.Enemies.Prefab("Grunt"), new Vector3(-8f, -4f, 0f), Quaternion.identity).GetComponent<Enemy>();
            var b = Object.Instantiate(Host.Enemies.Prefab("Grunt"), new Vector3(-10f, -4f, 0f), Quaternion.identity).GetComponent<Enemy>();
            a.IsBehaviourTreeEnabled = b.IsBehaviourTreeEnabled = false;
            Frames(2);
            int max = b.Health.MaxValue;
            // b is hit first and left for a second, so its white fill catches up to (max - 2) /
            // max.
            b.Hurt(hero.gameObject, 2, DamageType.None, ImpactSound.None, Hero.AttackType.Punch);
            Seconds(1.1f);
            // a becomes the target, then b again at once. b's white fill must start from its own
            // (max - 2) / max, not from a's full fill.
            a.Hurt(hero.gameObject, 1, DamageType.None, ImpactSound.None, Hero.AttackType.Punch);
            b.Hurt(hero.gameObject, 1, DamageType.None, ImpactSound.None, Hero.AttackType.Punch);
            Frames(1);
            Assert.Equal((max - 2f) / max, Hud.EnemyHealthBar.HealthBarWhiteFill.fillAmount, 3);
        }

        [Fact]
        public void SuperBarAndButtonsFollowSuper_TheButtonStartsSuperMode()
        {
            Begin();
            // With no super items owned, the button does not exist yet.
            Assert.Null(GameObject.Find("SuperModeButton"));
            // Owning two of item 8 gives the super bar two tanks. Item 0x13 is set to one as well.
            Profile[Id(8)] = 2;
            Profile[Id(0x13)] = 1;
            Frames(1);
            var tanks = GameObject.Find("SuperBar").GetComponentsInChildren<SuperTank>();
            Assert.Equal(2, tanks.Length);
            // Filling 1.5 fills the first tank and half the second, reading [1, 0.5]. The button
            // stays absent until 0.5 more fills both.
            hero.Super.FillTanks(1.5f);
            Assert.Equal(new[] { 1f, 0.5f }, tanks.Select(t => t.FillAmount));
            Assert.Null(GameObject.Find("SuperModeButton"));
            hero.Super.FillTanks(0.5f);
            Frames(1);
            Click("SuperModeButton");
            Assert.True(hero.Super.IsSuperModeActive);
            // Entering super mode removes the button and swaps the face. The power fist button
            // then puts the hero into the PowerFist state, and the battle cry button is absent.
            Assert.Null(GameObject.Find("SuperModeButton"));
            Assert.Equal("FaceSuper", Find<Image>("HeroFace").sprite.name);
            Click("PowerFistButton");
            RunUntil(() => Host.Status.StateName(hero) == "PowerFist", 1f, "power fist");
            Assert.Null(GameObject.Find("BattleCryButton"));
        }

        /// <summary>HeroFaceController.cs:58-67: a hit in super mode goes back to the super face. PauseButton.cs:30: Done clears the notification.</summary>
        [Fact]
        public void HeroFace_AHitInSuperModeEndsOnTheSuperFace_PauseButtonDoneClearsTheNotification()
        {
            Begin();
            Profile[Id(8)] = 1;
            Profile[Id(0x13)] = 1;
            // One tank is filled completely, so the button appears after a frame.
            hero.Super.FillTanks(1f);
            Frames(1);
            Click("SuperModeButton");
            // The kill shows the hurt face at once. Once the death has played out, super mode is
            // still active and the face ends on the super one.
            Cheats.Suicide();
            Assert.Equal("FaceHurt", Find<Image>("HeroFace").sprite.name);
            Seconds(3f); // the death runs at a quarter speed
            Assert.True(hero.Super.IsSuperModeActive);
            Assert.Equal("FaceSuper", Find<Image>("HeroFace").sprite.name);

            Hud.PauseButton.SetNotification();
            // SendMessage calls a method named Trigger, with "Done", on the pause button's
            // components.
            Hud.PauseButton.SendMessage("Trigger", "Done");
            Assert.False(Hud.PauseButton.IsNotificationShowing);
        }

        /// <summary>CoinIconSelector.cs:20-26: a wallet upgrade already owned picks its icon at once.</summary>
        [Fact]
        public void CoinIcon_AWalletUpgradeOwnedAtStartShowsItsIcon()
        {
            Begin();
            // The upgrade is owned before the selector exists, so the selector can only find it on
            // its first activation, not through a later inventory change.
            Profile[Id(Host.Items.WalletUpgrade2)] = 1;
            var go = new GameObject("CoinIcon", typeof(Image));
            // The object stays inactive while the selector is added and set up. Unity therefore
            // runs none of its Awake or OnEnable until SetActive(true), when the requirements and
            // icon are already in place.
            go.SetActive(false);
            var icon = go.AddComponent<CoinIconSelector>();
            icon.WalletIcon2 = Host.Scenes.BlankSprite("Wallet2");
            icon.WalletRequirement2 = new Inventory();
            icon.WalletRequirement2[Id(Host.Items.WalletUpgrade2)] = 1;
            icon.WalletRequirement3 = new Inventory();
            icon.WalletRequirement3[Id(Host.Items.WalletUpgrade3)] = 1;
            go.SetActive(true);
            Assert.Equal(icon.WalletIcon2, go.GetComponent<Image>().sprite);
        }

        /// <summary>
        /// ItemPanel.cs:45-57, 90-93, QuestItemPanel.cs:15, SuperBar.cs:20: destroyed panels and bars stop following
        /// what outlives them; an override set before Start is followed once, and not after it is replaced.
        /// </summary>
        [Fact]
        public void HudPieces_DestroyedOnesStopListening_AnEarlyOverrideIsDroppedWhenReplaced()
        {
            Begin();
            ItemPanel NewPanel<T>() where T : ItemPanel
            {
                // Each panel gets its own unparented label. The label outlives the panel, so its
                // last text can still be read after the panel is destroyed.
                var panel = new GameObject(typeof(T).Name, typeof(RectTransform)).AddComponent<T>();
                panel.AmountLabel = new GameObject("Label", typeof(Text)).GetComponent<Text>();
                return panel;
            }
            var panels = new[] { NewPanel<ItemPanel>(), NewPanel<QuestItemPanel>(), NewPanel<ItemPanel>() };
            // Panels 0 and 2 share the coins panel's item info. The quest item panel has none.
            panels[0].ItemUIInfo = panels[2].ItemUIInfo = Find<ItemPanel>("CoinsPanel").ItemUIInfo;
            var early = new Inventory();
            // The override is set before the panel's Start runs on the next frame and replaced
            // after it. The panel must follow only the replacement.
            panels[2].InventoryOverride = early;
            Frames(1);
            panels[2].InventoryOverride = new Inventory();
            // Unity destroys objects at the end of the frame, so one frame passes before the
            // inventories change.
            Object.Destroy(panels[0].gameObject);
            Object.Destroy(panels[1].gameObject);
            Object.Destroy(GameObject.Find("SuperBar"));
            Frames(1);
            // These changes reach every source that a destroyed piece or the early override could
            // follow. The fact then checks that nothing was logged.
            Profile[Id(Host.Items.Coins)] = early[Id(Host.Items.Coins)] = 7;
            Gameplay.Instance.QuestTargetInventory[Id(Host.Items.Package)] = 1;
            Profile[Id(8)] = 1;
            hero.Super.FillTanks(1f);
            // Panel 0 keeps the "0" it showed before it was destroyed, and the quest panel never
            // wrote any text. Panel 2 shows 0 from the empty replacement rather than 7 from the
            // early override.
            Assert.Equal(new[] { "0", "", "0" }, panels.Select(p => p.AmountLabel.text));
            Assert.Empty(Object.FindObjectsOfType<SuperTank>());
            Assert.Empty(LoggedErrors());
        }

        /// <summary>QuestDetails.cs:73-92: shown again for a quest with fewer rewards, the spare reward panel is hidden.</summary>
        [Fact]
        public void QuestDetails_AQuestWithFewerRewardsHidesTheSparePanel()
        {
            Begin();
            // QuestDetails reads its quest from static fields, so these are set before the screen
            // is pushed.
            QuestDetails.Quest = Resources.Load<Quest>(ItemDatabase.Instance.GetItem(Id(Host.Items.Quest01)).ResourcePath);
            QuestDetails.QuestModeStart = true;
            BeltenixGame.Instance.UIStack.Push("QuestDetails");
            QuestDetails details = null;
            // The push builds the screen, so the fact waits for it to exist and keeps the
            // instance.
            RunUntil(() => (details = Object.FindObjectOfType<QuestDetails>()) != null, 1f, "details");
            Assert.Equal("1", details.RewardItemPanels[1].AmountLabel.text);
            QuestDetails.Quest = Resources.Load<Quest>(ItemDatabase.Instance.GetItem(Id(Host.Items.Quest02)).ResourcePath);
            // OnShow runs again on the same instance with the second quest, reusing the panels
            // filled for the first. Panel 1 must now be hidden.
            details.OnShow();
            Assert.Equal("2", details.RewardItemPanels[0].AmountLabel.text);
            Assert.False(details.RewardItemPanels[1].gameObject.activeSelf);
        }

        /// <summary>MapRoom.cs:70-73, 117: the target room's pulse and its arrow's pulse end with the map.</summary>
        [Fact]
        public void Map_TheTargetRoomAndArrowPulsesEndWithTheMap()
        {
            Begin();
            StartQuest(Host.Items.Quest01);
            Click("PauseButton");
            // The map content is scrolled far to one side before the alley's room background and
            // arrow image are taken.
            Find<ScrollRect>("Map").content.anchoredPosition = new Vector2(-3000f, 0f);
            Frames(2);
            var pulses = new[] { Find<MapRoom>("MapRoomAlley").Background.GetComponent<Image>(), GameObject.Find("Arrow_MapRoomAlley").GetComponentInChildren<Image>() };
            // The colours are read after the map closes. If they are unchanged a quarter second
            // later, neither pulse is still running.
            Back();
            Frames(1);
            var colours = pulses.Select(i => i.color).ToArray();
            Seconds(0.25f);
            Assert.Equal(colours, pulses.Select(i => i.color));
        }

        [Fact]
        public void ItemPanels_CountCoinsAndQuestItems_ShowANewItem_ConsumableButtonsUseTheirItem()
        {
            Begin();
            PickUp("Coins");
            int coins = Profile[Id(1)];
            Assert.True(coins > 0);
            Assert.Equal(coins.ToString(), Label("CoinsPanelAmount"));
            // The label updates with no frame in between, so it follows the inventory as it
            // changes.
            Profile[Id(1)] -= 1;
            Assert.Equal((coins - 1).ToString(), Label("CoinsPanelAmount"));

            PickUp("Keycard");
            // A first-seen item opens the new item panel and pauses entities until the panel is
            // clicked and has animated away.
            Assert.True(Hud.NewItemPanel.gameObject.activeSelf);
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.Entities));
            Click("NewItemPanel");
            Seconds(0.5f);
            Assert.False(Hud.NewItemPanel.gameObject.activeSelf);
            Assert.False(PauseStack.Instance.IsPaused(PauseFlags.Entities));

            // From full, 5 damage leaves 7 health, so health above 7 after the button proves the
            // consumable was used.
            hero.Hurt(hero.gameObject, 5, DamageType.None, ImpactSound.None);
            Profile[Id(Host.Items.HealthConsumable)] = 1;
            Assert.Equal("1", Label("HealthConsumableButtonAmount"));
            Click("HealthConsumableButton");
            Assert.True(hero.Health.Value > 7);
            Assert.Equal("0", Label("HealthConsumableButtonAmount"));

            StartQuest(Host.Items.Quest01);
            Frames(1);
            // The quest start banner is waited out before the quest item label is read.
            RunUntil(() => Hud.GetComponentInChildren<TitleBar>() == null, 3f, "start banner");
            Frames(1);
            Assert.Equal("0/1", Label("QuestItemAmount"));
            // Putting the package into the quest-keep inventory brings the count to its target and
            // turns it green.
            Gameplay.Instance.GetInventory(InventoryType.QuestKeep)[Id(Host.Items.Package)] = 1;
            Assert.Equal("1/1", Label("QuestItemAmount"));
            Assert.Equal(Color.green, Find<Text>("QuestItemAmount").color);
        }

        /// <summary>The piece completion animations on screen, by the clip each plays.</summary>
        private static string[] Completions()
            => Object.FindObjectsOfType<Animator>().Where(a => a.GetComponent<IPieceCompletion>() != null)
                .Select(a => a.GetCurrentAnimatorClipInfo(0).Select(c => c.clip.name).FirstOrDefault()).ToArray();

        [Fact]
        public void PieceCompletions_PlayOneAfterAnother_ThenConvertThePieces()
        {
            Begin();
            // With three of item 6 owned, the heart piece picked up next plays the completion
            // named HeartPiece4.
            Profile[Id(6)] = 3;
            PickUp("HeartPiece");
            // A super piece added while the heart animation plays must wait, since only one
            // completion is on screen at a time.
            var superPiece = new Inventory();
            superPiece[Id(9)] = 1;
            Profile.Add(superPiece);
            Assert.Equal(new[] { "HeartPiece4" }, Completions());
            // The conversion empties item 6 and brings item 4 and the hero's maximum health to 16,
            // now shown in four containers.
            RunUntil(() => Profile[Id(4)] == 16, 1.5f, "heart container from the pieces");
            Assert.Equal(0, Profile[Id(6)]);
            Assert.Equal(16, hero.Health.MaxValue);
            Assert.Equal(4, Fills(Hud.HealthBar).Length);
            Assert.Empty(Completions());
            // After a short gap, the queued super piece animation plays and ends within about a
            // second.
            Seconds(0.3f);
            Assert.Equal(new[] { "SuperPiece1" }, Completions());
            Seconds(1.1f);
            Assert.Empty(Completions());
            Assert.Equal(1, Profile[Id(9)]);
        }

        [Fact]
        public void TitleBarsForQuestStartCompletion_GoArrowAfterTheBanner_QuestTimerCountsDown()
        {
            Begin();
            // A one-node behaviour tree plays a start title bar with a right arrow. runForever is
            // false, so it runs only once.
            var step = new GameObject("QuestStep").AddComponent<BehaviourTreeOwner>();
            step.BT = step.gameObject.AddComponent<BehaviourTree>();
            step.BT.primeNode = new BTAction(new PlayTitleBar { TitleType = TitleBarType.Start, Arrow = GoArrow.Direction.Right });
            step.runForever = false;
            step.StartBehaviour();
            Frames(1);
            var bar = Hud.GetComponentInChildren<TitleBar>();
            Assert.Equal("UI.Quest_Start", bar.Text2.Key);
            // The banner gives way to the go arrow, named after its direction's prefab, which then
            // removes itself.
            RunUntil(() => Hud.GetComponentInChildren<GoArrow>() != null, 2.5f, "go arrow");
            Assert.Null(Hud.GetComponentInChildren<TitleBar>());
            Assert.Equal("GoArrowRight(Clone)", Hud.GetComponentInChildren<GoArrow>().name);
            RunUntil(() => Hud.GetComponentInChildren<GoArrow>() == null, 2f, "go arrow gone");

            // The quest is started straight through the controller, without Settle, so the timer
            // is read while the start banner is up.
            Gameplay.Instance.Quests.StartQuest(Resources.Load<Quest>(ItemDatabase.Instance.GetItem(Id(Host.Items.Quest02)).ResourcePath));
            Frames(2);
            var blackboard = QuestController.ActiveQuestRuntime.GetComponent<Blackboard>();
            // The label should show the remaining time rounded up to whole seconds. For example,
            // 59.4 seconds left becomes 60 before formatting.
            string Shown() => GameUtil.FormatTimeString(Mathf.CeilToInt((float)blackboard.GetData("TimeRemaining", typeof(float), false).objectValue));
            string first = Shown();
            Assert.Equal(first, Label("TimerLabel"));
            // After just over a second, the rounded value must have changed and the label must
            // have followed it.
            Seconds(1.05f);
            Assert.NotEqual(first, Shown());
            Assert.Equal(Shown(), Label("TimerLabel"));
            Assert.Equal(1f, Find<CanvasGroup>("Timer").alpha);
            RunUntil(() => Hud.GetComponentInChildren<TitleBar>() == null, 2f, "start banner");

            // Completing the quest shows the complete banner and fades the timer out within 0.6 s.
            Cheats.CompleteQuest();
            Frames(1);
            Assert.Equal("UI.Quest_Complete", Hud.GetComponentInChildren<TitleBar>().Text2.Key);
            Seconds(0.6f);
            Assert.Equal(0f, Find<CanvasGroup>("Timer").alpha);
        }

        [Fact]
        public void PauseButtonOrBackPauses_MapShowsRooms_OptionsResume_AbortShowsTheFailedBanner()
        {
            Begin();
            Click("PauseButton");
            Assert.Equal("PauseMenu", Top);
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.Entities));
            var plaza = Find<MapRoom>("MapRoomPlaza");
            var alley = Find<MapRoom>("MapRoomAlley");
            // On pausing, the map marks the hero's room, shows its doodads and draws the alley
            // gray.
            Assert.True(plaza.HeroMarker.activeSelf);
            Assert.False(alley.HeroMarker.activeSelf);
            Assert.True(plaza.Background.transform.Find("Doodads").gameObject.activeSelf);
            Assert.Equal(Color.gray, alley.Background.GetComponent<Image>().color);

            Click("OptionsTab");
            // The toggle writes the music setting immediately, with no confirm step.
            Find<Toggle>("MusicToggle").isOn = false;
            Assert.False(SaveSystem.Instance.GameSettings.PlayMusic);
            Click("ComicSelectButton");
            Assert.Equal("ComicSelect", Top);
            // Back pops only the top screen, which returns to the pause menu.
            Back();
            Assert.Equal("PauseMenu", Top);
            Click("ResumeButton");
            Assert.Null(Top);
            Assert.False(PauseStack.Instance.IsPaused(PauseFlags.All));

            StartQuest(Host.Items.Quest01);
            // Back during play opens the pause menu, as the pause button does.
            Back();
            Assert.Equal("PauseMenu", Top);
            var target = Find<MapRoom>("MapRoomAlley").Background.GetComponent<Image>();
            Seconds(0.25f);
            // A quarter second into the pulse, the target room is tinted towards red: red stays
            // high and green is lowered.
            Assert.True(target.color.g < 0.9f && target.color.r > 0.9f, "the quest's target room pulses");
            // Back closes the pause menu, and the next Back opens it again.
            Back();
            Assert.Null(Top);
            Back();
            Assert.Equal("PauseMenu", Top);
            Click("CurrentQuestButton");
            Assert.Equal("QuestDetails", Top);
            // Aborting clears the whole UI stack, shows the failed banner with the aborted reason
            // and leaves no active quest.
            Click("AbortQuest");
            Frames(1);
            Assert.Null(Top);
            var failed = Hud.GetComponentInChildren<TitleBarQuestFailed>();
            Assert.Equal("Failure_Reason_Aborted", failed.Reason.Key);
            Assert.Null(QuestController.ActiveQuest);
        }

        /// <summary>The power fist's pooled stop effects are paused before their fade is built: a pause still goes through.</summary>
        [Fact]
        public void PauseWithASuperMoveOwned_PausesAndResumesTheHero()
        {
            Begin();
            Profile[Id(Host.HeroAssets.Ids.PowerFist1)] = 1;
            // Two frames after the move is owned, a pause and resume must still go through. The
            // base class's helper then checks that the hero walks.
            Frames(2);
            Click("PauseButton");
            Assert.Equal("PauseMenu", Top);
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.Entities));
            Click("ResumeButton");
            Assert.False(PauseStack.Instance.IsPaused(PauseFlags.All));
            AssertHeroWalksLeft(hero, "the hero walks again");
            Assert.Empty(LoggedErrors());
        }

        /// <summary>PauseMenu.cs:145-154: only the popup's null answer (its No, "Quit") quits, clearing every pause.</summary>
        [Fact]
        public void PauseQuit_AsksFirst_OnlyTheQuitAnswerLeavesForTheMainMenu()
        {
            Begin();
            Click("PauseButton");
            Click("QuitButton");
            Assert.Equal("ConfirmationPopup", Top);
            // Yes keeps the pause menu up.
            Click("YesButton");
            Assert.Equal("PauseMenu", Top);
            Click("QuitButton");
            Click("NoButton");
            RunUntil(() => Top == "MainMenu", 5f, "main menu");
            // Unity's overloaded equality is used instead of Assert.Null, because a destroyed
            // object compares equal to null even though the reference itself is not null.
            Assert.True(Gameplay.Instance == null);
            Assert.Equal(PauseFlags.None, PauseStack.Instance.ActiveFlags);
        }

        [Fact]
        public void Cheats_GodModeAndMaxDamage_AndTheScreensTheyOpen()
        {
            Begin();
            Click("PauseButton");
            Click("CheatsButton");
            Assert.Equal("CheatsMenu", Top);
            // The cheats menu names the current room.
            Assert.Equal("Room: Plaza", Label("RoomLabel"));
            // Each cheat button turns yellow while its cheat is on.
            Click("GodModeButton");
            Assert.True(hero.Health.Invincible);
            Assert.Equal(Color.yellow, Find<Image>("GodModeButton").color);
            Click("MaxDamageButton");
            Assert.True(hero.HasMaxDamage);
            Assert.Equal(Color.yellow, Find<Image>("MaxDamageButton").color);
            Click("RoomSelectButton");
            Assert.Equal("RoomSelect", Top);
            // Clearing the stack closes every screen at once. The hit afterwards must leave health
            // at its maximum because god mode stays on.
            BeltenixGame.Instance.UIStack.Clear();
            Frames(1);
            hero.Hurt(hero.gameObject, 5, DamageType.None, ImpactSound.None);
            Assert.Equal(hero.Health.MaxValue, hero.Health.Value);
        }

        [Fact]
        public void Dialogue_LinesOfATreeShowInOrder_WithTheSpeakersNameAndFace()
        {
            Begin();
            // Both quests and the intro item are owned before the talk. The lines expected below
            // are what the giver's tree gives in that state.
            Profile[Id(Host.Items.Quest01)] = 1;
            Profile[Id(Host.Items.Quest02)] = 1;
            Profile[Id(Host.Items.QuestGiverIntro)] = 1;
            var giver = GameObject.Find("QuestGiver").GetComponent<QuestGiver>();
            // Calling the interaction directly starts the tree. One frame later the first line,
            // speaker key and portrait show, and the world is paused.
            giver.OnHeroInteraction(hero);
            Frames(1);
            var dialogue = Hud.Dialogue;
            Assert.True(dialogue.gameObject.activeSelf);
            Assert.Equal("Dialogue_QuestGiver_1", dialogue.Text.Key);
            Assert.Equal("Char_Name_Shannon", dialogue.Speaker.Key);
            Assert.Equal(giver.EntityInfo.Portrait, dialogue.Face.sprite);
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.World));
            // Each click advances one line. After the last line the box closes and the world pause
            // is released.
            Click("Dialogue");
            Assert.Equal("Dialogue_QuestGiver_2", dialogue.Text.Key);
            Click("Dialogue");
            Seconds(0.5f);
            Assert.False(dialogue.gameObject.activeSelf);
            Assert.False(dialogue.IsActive());
            Assert.False(PauseStack.Instance.IsPaused(PauseFlags.World));
        }

        /// <summary>Dialogue.cs:74-96: a tree started while another shows waits for it; each show pauses once, each end resumes.</summary>
        [Fact]
        public void Dialogue_ASecondTreeWaitsForTheFirst_PausesStayPaired()
        {
            Begin();
            var giver = GameObject.Find("QuestGiver").GetComponent<QuestGiver>();
            var first = giver.GetComponent<NodeCanvas.BehaviourTrees.BeltenixDialogueTree>();
            var second = new GameObject("Bystander").AddComponent<NodeCanvas.BehaviourTrees.BeltenixDialogueTree>();
            // A one-statement tree gives a second speaker its own name and text keys.
            second.primeNode = new NodeCanvas.DialogueTrees.BeltenixStatementNode { Name = EntityNameKey.Char_Name_KO, TextKey = "Dialogue_Bystander" };
            // Both trees start in the same frame. The giver's tree, started first, takes the box.
            first.StartGraph(giver, giver.gameObject.AddComponent<Blackboard>());
            second.StartGraph(hero, second.gameObject.AddComponent<Blackboard>());
            Assert.Equal("Dialogue_QuestGiver_1", Hud.Dialogue.Text.Key);
            // Two clicks finish the giver's two lines. The bystander's line then shows with the
            // world still paused.
            Click("Dialogue");
            Click("Dialogue");
            Assert.Equal("Dialogue_Bystander", Hud.Dialogue.Text.Key);
            Assert.Equal("Char_Name_KO", Hud.Dialogue.Speaker.Key);
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.World));
            Click("Dialogue");
            Seconds(0.5f);
            Assert.False(Hud.Dialogue.IsActive());
            // Each show's pause is matched by its end, so no flag is left.
            Assert.Equal(PauseFlags.None, PauseStack.Instance.ActiveFlags);
        }

        /// <summary>A dialogue node that waits without a line.</summary>
        private class Waits : NodeCanvas.DialogueTrees.DLGNodeBase
        {
            /// <summary>
            /// Always returning Running keeps the tree open without ever sending a line.
            /// </summary>
            protected override NodeCanvas.Status OnExecute() => NodeCanvas.Status.Running;
        }

        /// <summary>Dialogue.cs:89-93: a queued tree whose line comes after the first tree ends shows it then.</summary>
        [Fact]
        public void Dialogue_AQueuedTreeWithoutItsLineYetShowsItWhenItComes()
        {
            Begin();
            var giver = GameObject.Find("QuestGiver").GetComponent<QuestGiver>();
            var second = new GameObject("Bystander").AddComponent<NodeCanvas.BehaviourTrees.BeltenixDialogueTree>();
            second.primeNode = new Waits();
            giver.GetComponent<NodeCanvas.BehaviourTrees.BeltenixDialogueTree>().StartGraph(giver, giver.gameObject.AddComponent<Blackboard>());
            second.StartGraph(hero, second.gameObject.AddComponent<Blackboard>());
            // After the giver's lines end, the box stays active, waiting on the queued tree that
            // has not sent its line yet.
            Click("Dialogue");
            Click("Dialogue");
            Assert.True(Hud.Dialogue.IsActive());
            // The line is delivered by hand. Its Continue stops the second tree, so the next click
            // ends it and the box closes with no pause left.
            Hud.Dialogue.ProcessDialogueInfo(new DialogueInfo { NameKey = EntityNameKey.Char_Name_KO, TextKey = "Dialogue_Bystander", Continue = second.StopGraph, DialogueTree = second });
            Assert.Equal("Dialogue_Bystander", Hud.Dialogue.Text.Key);
            Click("Dialogue");
            Seconds(0.5f);
            Assert.False(Hud.Dialogue.IsActive());
            Assert.Equal(PauseFlags.None, PauseStack.Instance.ActiveFlags);
        }
    }
}
