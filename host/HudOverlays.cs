// Buttons `click <name>` drives:
//   HUD:         PauseButton, SuperModeButton, PowerFistButton, BattleCryButton, SpiritStrikeButton,
//                HealthConsumableButton, SuperConsumableButton, Dialogue (next line), NewItemPanel (dismiss), SkipButton
//   PauseMenu:   ResumeButton, KOTab, ItemsTab, MapTab, OptionsTab, CurrentQuestButton (quest details and abort),
//                ComicSelectButton, CheatsButton, QuitButton (then the popup's button that answers null quits),
//                LanguageButton, GameCenterButton; toggles (tap): MusicToggle, SoundToggle, VoicesToggle, VibrateToggle,
//                item slots (tap): CoinsSlot, HealthConsumableSlot, SuperConsumableSlot, HeartPieceSlot, SuperPieceSlot,
//                PunchSlot, KickSlot, SlamSlot, ThrowSlot, PowerFist1Slot, BattleCry1Slot, SpiritStrike1Slot
//   ComicSelect: Read<comic> (owned comics only), ComicSelectBackButton
//   CheatsMenu:  GodModeButton, MaxDamageButton, TurboButton, FillSuperButton, GiveCoinsButton, GiveSuperDiscsButton,
//                UnlockAllItemsButton, ResetDataButton, CompleteQuestButton, FailQuestButton, SuicideButton,
//                TeleportButton, DrivingShortcutButton, RoomSelectButton, ComicsButton, CheatsCloseButton
using System.Linq;
using BELTENIX;
using BELTENIX.Quests;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using BELTENIX.UI.Map;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static Host.HudScene;

namespace Host
{
    /// <summary>The pause and cheats overlay scenes, and the HUD prefabs the game loads by path.</summary>
    public static class HudOverlays
    {
        /// <summary>The rooms the map shows, at their places on it.</summary>
        private static readonly (string room, Vector2 at)[] MapLayout =
            { ("Yard", new Vector2(-750f, 0f)), ("Plaza", new Vector2(-450f, 0f)), ("Alley", new Vector2(-150f, 0f)), ("Docks", new Vector2(150f, 0f)), ("Highway", new Vector2(450f, 0f)) };

        /// <summary>The comic items 0x22..0x26, each comic's scene named as its item.</summary>
        private static readonly string[] Comics = { "00_PlazaDestruction", "05_HeroTonicDiscovered", "06_BrainVacuumObtained", "11_DarrellShannonBoxMan", "16_BoxManRevealed" };

        /// <summary>
        /// These names serve both as slot names and as paths under Prefabs/Items/Moves, matching
        /// the names HeroAssets registers; only level 1 of each super move is listed.
        /// </summary>
        private static readonly string[] Moves = { "Punch", "Kick", "Slam", "Throw", "PowerFist1", "BattleCry1", "SpiritStrike1" };

        /// <summary>
        /// Builds the SuperTank and map Arrow prefabs, patches the loaded door graph and move
        /// prefabs, then registers the three overlay builders. The move prefabs are loaded by path,
        /// so HeroAssets.Register must run first, or every load returns null and that step is
        /// skipped.
        /// </summary>
        public static void Register()
        {
            using (Engine.PrefabScope())
            {
                var tank = Node("SuperTank", null).AddComponent<SuperTank>();
                // The slider's fill image is the SuperTank's own Fill child, and three blank
                // sprites give it its tank states.
                tank.gameObject.AddComponent<Slider>().fillRect = Img("Fill", tank.transform).rectTransform;
                tank.SuperTankSprites = new[] { Scenes.BlankSprite("Tank0"), Scenes.BlankSprite("Tank1"), Scenes.BlankSprite("Tank2") };
                Resources.Register("Prefabs/UI/HUD/SuperTank", tank.gameObject);
                // The arrow holds one 40 by 40 image child and is registered at the path the map
                // loads it from.
                var arrow = Node("Arrow", null).AddComponent<MapArrow>();
                ((RectTransform)Img("ArrowImage", arrow.transform).transform).sizeDelta = new Vector2(40f, 40f);
                Resources.Register("Prefabs/UI/Map/Arrow", arrow.gameObject);
            }
            // The map marks the Alley, where Quest01's enemy is found, as that quest's target.
            var alley = Resources.Load<DoorGraph>("Data/DoorGraph")?.Rooms.FirstOrDefault(r => r.name == "Alley");
            // alley is null when there is no DoorGraph asset or no room named Alley. The empty
            // check stops a repeated Register from adding a second condition and leaves alone any
            // conditions the room already has.
            if (alley != null && alley.TargetConditions.Count == 0)
                alley.TargetConditions.Add(new QuestCondition { Requirement = QuestCondition.ConditionType.CurrentQuestIs, ItemOrQuestID = Items.Id(Items.Quest01) });
            // The KO tab shows the moves: their prefabs get the interface info the tab reads, if they have none.
            foreach (var move in Moves)
            {
                var prefab = Resources.Load<GameObject>("Prefabs/Items/Moves/" + move);
                // A prefab that already has a UIInfo keeps it, so running Register again adds
                // nothing. For "Punch" the keys are "Move_Punch" and "Move_Punch_Description",
                // with the icon a blank sprite named Punch.
                if (prefab != null && prefab.GetComponent<BELTENIX.Items.UIInfo>() == null)
                {
                    var info = prefab.AddComponent<BELTENIX.Items.UIInfo>();
                    info.NameKey = "Move_" + move;
                    info.TypeKey = "UI.Move";
                    info.DescriptionKey = "Move_" + move + "_Description";
                    info.Icon = Scenes.BlankSprite(move);
                }
            }
            // Only the builder methods are passed here; each overlay's objects are made when its
            // builder runs.
            SceneManager.RegisterScene("PauseMenu", BuildPauseMenu);
            SceneManager.RegisterScene("CheatsMenu", BuildCheatsMenu);
            // Until the comics area registers its own (later, so it replaces this one): the comics of the database.
            SceneManager.RegisterScene("ComicSelect", BuildComicSelect);
        }

        /// <summary>
        /// Each overlay's root node is named after its scene, and CurrentSceneName holds the same
        /// string.
        /// </summary>
        private static T Overlay<T>(string scene) where T : UIOverlay
        {
            var overlay = Node(scene, null).AddComponent<T>();
            overlay.CurrentSceneName = scene;
            return overlay;
        }

        /// <summary>
        /// The KO, Items, Map and Options tabs each get a content node under the menu, and one
        /// button per tab switches between them. The builder reads Gameplay.Instance.Hero, so it
        /// needs a running game with its hero.
        /// </summary>
        private static void BuildPauseMenu()
        {
            var menu = Overlay<PauseMenu>("PauseMenu");
            var t = menu.transform;
            menu.QuitConfirmation = new ConfirmationInfo { TitleKey = "UI.Pause.Quit", MessageKey = "UI.Pause.QuitMessage", YesKey = "UI.Back", NoKey = "UI.Quit" };
            Button("ResumeButton", t, menu.Close);
            Button("KOTab", t, menu.SetKOTab);
            Button("ItemsTab", t, menu.SetItemsTab);
            Button("MapTab", t, menu.SetMapTab);
            Button("OptionsTab", t, menu.SetOptionsTab);
            // Each tab has a selected image of its own, named after the tab with "Selected"
            // appended.
            menu.KOTabSelected = Img("KOTabSelected", t);
            menu.ItemsTabSelected = Img("ItemsTabSelected", t);
            menu.MapTabSelected = Img("MapTabSelected", t);
            menu.OptionsTabSelected = Img("OptionsTabSelected", t);
            menu.CurrentQuestButton = Button("CurrentQuestButton", t, menu.OpenQuestAbortMenu);
            // When there is no active quest, this text is given the quest-default key; the
            // one-liner text below starts without one.
            menu.NoActiveQuestText = Localized("NoActiveQuest", t, "Quest_Default_GoalOneLiner");
            menu.QuestOneLinerText = Localized("QuestOneLiner", t);
            menu.QuestIcon = Img("QuestIcon", t);
            Button("ComicSelectButton", t, menu.OpenComicSelectScreen);
            Button("CheatsButton", t, menu.OpenCheatsMenu);
            Button("QuitButton", t, menu.Quit);

            // KO: the hero's moves; Items: wallet, consumables and pieces. Each slot fills the tab's info panel.
            var hero = Gameplay.Instance.Hero;
            // This gives seven pairs such as ("PunchSlot", "Prefabs/Items/Moves/Punch"), one per
            // entry of Moves, in the same order.
            menu.KOTabContent = Tab("KOTab", t, Moves.Select(m => (m + "Slot", "Prefabs/Items/Moves/" + m)).ToArray());
            menu.ItemsTabContent = Tab("ItemsTab", t, ("CoinsSlot", "Prefabs/Items/Coins"),
                ("HealthConsumableSlot", "Prefabs/Items/Consumables/HealthConsumable"), ("SuperConsumableSlot", "Prefabs/Items/Consumables/SuperConsumable"),
                ("HeartPieceSlot", "Prefabs/Items/HeartContainerPiece"), ("SuperPieceSlot", "Prefabs/Items/SuperTankPiece"));
            // Transform.Find looks for a direct child called HeartPieceSlot under the items
            // content. It returns null when there is none, and Pieces needs a real slot.
            Pieces(menu.ItemsTabContent.Find("HeartPieceSlot"), hero.HeartContainerPieceID);
            Pieces(menu.ItemsTabContent.Find("SuperPieceSlot"), hero.SuperTankPieceID);

            // Map: a scroll view over the rooms of the door graph.
            menu.MapTabContent = (RectTransform)Node("MapTabContent", t).transform;
            // The view is 800 by 600 and scrolls over content of 1600 by 1200.
            var scroll = Node("Map", menu.MapTabContent).AddComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(800f, 600f);
            scroll.content = (RectTransform)Node("MapContent", scroll.transform).transform;
            scroll.content.sizeDelta = new Vector2(1600f, 1200f);
            // With no DoorGraph instance the list is empty, so no rooms and no zone labels are
            // made.
            var rooms = DoorGraph.Instance != null ? DoorGraph.Instance.Rooms : new RoomNode[0];
            // Rooms sit at x from -750 to 450 in steps of 300; each is 250 wide, which leaves 50
            // between neighbours. A layout room missing from the graph is skipped.
            foreach (var (name, at) in MapLayout)
            {
                var node = rooms.FirstOrDefault(r => r != null && r.name == name);
                if (node == null) continue;
                var room = Node("MapRoom" + name, scroll.content).AddComponent<MapRoom>();
                ((RectTransform)room.transform).sizeDelta = new Vector2(250f, 150f);
                ((RectTransform)room.transform).anchoredPosition = at;
                room.Room = node;
                // The background carries an empty Doodads child, and the hero, quest and secret
                // markers are separate images on the room.
                room.Background = Img("Background", room.transform).gameObject;
                Node("Doodads", room.Background.transform);
                room.HeroMarker = Img("HeroMarker", room.transform).gameObject;
                room.QuestMarker = Img("QuestMarker", room.transform).gameObject;
                room.SecretMarker = Img("SecretMarker", room.transform).gameObject;
            }
            // A zone label appears only when its first room (Plaza for Downtown, Docks for Harbor)
            // is in the graph, and it is tied to that room.
            foreach (var (zone, first) in new[] { ("Downtown", "Plaza"), ("Harbor", "Docks") })
            {
                var node = rooms.FirstOrDefault(r => r != null && r.name == first);
                if (node != null) Label("Zone" + zone, scroll.content, zone).gameObject.AddComponent<MapZoneDiscovery>().FirstRoomOfZone = node;
            }

            // Options: the four toggles (an X shows while off), version, language and achievements.
            menu.OptionsTabContent = (RectTransform)Node("OptionsTabContent", t).transform;
            var o = menu.OptionsTabContent;
            // Each toggle is built by the Toggle helper below, which wires the menu's handler
            // together with the X image.
            menu.MusicToggle = Toggle("MusicToggle", o, menu.ToggleMusic);
            menu.SoundEffectsToggle = Toggle("SoundToggle", o, menu.ToggleSoundEffects);
            menu.VoiceOverToggle = Toggle("VoicesToggle", o, menu.ToggleVoiceOvers);
            menu.VibrateToggle = Toggle("VibrateToggle", o, menu.ToggleVibration);
            menu.VersionLabel = Label("Version", o);
            // The fader is a node with an InfoTextLabel child under it.
            menu.InfoTextFader = Node("InfoText", o).AddComponent<InfoTextFader>();
            Label("InfoTextLabel", menu.InfoTextFader.transform);
            Button("LanguageButton", o, menu.OpenLanguageSelectScreen);
            Button("GameCenterButton", o, menu.OpenGameCenter);
        }

        /// <summary>
        /// Builds name + "Content" holding one name + "Info" panel, which all the slots share as
        /// their info panel. Because it is suffixed, "KOTabContent" never clashes with the "KOTab"
        /// button on the same parent.
        /// </summary>
        private static RectTransform Tab(string name, Transform parent, params (string slot, string item)[] slots)
        {
            var content = (RectTransform)Node(name + "Content", parent).transform;
            var info = Node(name + "Info", content).AddComponent<ItemInfoPanel>();
            info.NameLabel = Localized("ItemName", info.transform);
            info.TypeLabel = Localized("ItemType", info.transform);
            info.DescriptionLabel = Localized("ItemDescription", info.transform);
            foreach (var (slot, item) in slots)
            {
                var panel = ItemSlot<ItemPanel>(slot, content, item);
                panel.ItemInfoPanel = info;
                // Each slot hides when its item is missing and gets a Toggle of its own.
                panel.HideIfMissing = true;
                panel.gameObject.AddComponent<Toggle>();
            }
            return content;
        }

        /// <summary>
        /// The slot listens for the piece id, and its fill image is named after the slot plus
        /// "Fill".
        /// </summary>
        private static void Pieces(Transform slot, UnityGuid pieceID)
        {
            var pieces = slot.gameObject.AddComponent<ContainerPanel>();
            pieces.ContainerPieceListenerID = pieceID;
            pieces.ContainerPanelFill = Img(slot.name + "Fill", slot);
            // Range(1, 4) yields 1, 2, 3 and 4, so there are four sprites, named Portion1 to
            // Portion4.
            pieces.Portions = Enumerable.Range(1, 4).Select(i => Scenes.BlankSprite("Portion" + i)).ToArray();
        }

        private static Toggle Toggle(string name, Transform parent, UnityEngine.Events.UnityAction<bool> changed)
        {
            // The toggle sits on an image named after it, and its X image is a child named name +
            // "X".
            var toggle = Img(name, parent).gameObject.AddComponent<Toggle>();
            var flip = toggle.gameObject.AddComponent<FlipToggle>();
            flip.DisabledX = Img(name + "X", toggle.transform);
            // Listeners run in the order they were added, so the menu's handler sees the new value
            // before FlipToggle updates the X.
            toggle.onValueChanged.AddListener(changed);
            toggle.onValueChanged.AddListener(flip.UpdateImage);
            return toggle;
        }

        private static void BuildCheatsMenu()
        {
            var menu = Overlay<CheatsMenu>("CheatsMenu");
            var t = menu.transform;
            menu.RoomLabel = Label("RoomLabel", t);
            menu.QuestLabel = Label("QuestLabel", t);
            // For the three on/off cheats the menu keeps the button's image rather than the button
            // itself.
            menu.GodModeButton = Button("GodModeButton", t, menu.ToggleGodMode).image;
            menu.MaxDamageButton = Button("MaxDamageButton", t, menu.ToggleMaxDamage).image;
            menu.TurboButton = Button("TurboButton", t, menu.ToggleTurbo).image;
            Button("FillSuperButton", t, menu.FillSuper);
            Button("GiveCoinsButton", t, menu.GiveCoins);
            Button("GiveSuperDiscsButton", t, menu.GiveSuperDiscs);
            Button("UnlockAllItemsButton", t, menu.UnlockAllItems);
            Button("ResetDataButton", t, menu.ResetData);
            Button("CompleteQuestButton", t, menu.CompleteQuest);
            Button("FailQuestButton", t, menu.FailQuest);
            Button("SuicideButton", t, menu.Suicide);
            Button("TeleportButton", t, menu.TeleportToBELTENIX);
            Button("DrivingShortcutButton", t, menu.DrivingShortcut);
            // These two buttons push another overlay scene by name instead of calling a menu
            // method.
            Button("RoomSelectButton", t, () => menu.PushScene("RoomSelect"));
            Button("ComicsButton", t, () => menu.PushScene("ComicSelect"));
            Button("CheatsCloseButton", t, menu.Close);
        }

        private static void BuildComicSelect()
        {
            var menu = Overlay<ComicSelectMenu>("ComicSelect");
            // Panel i unlocks with item 0x22 + i, so the five comics use items 0x22 to 0x26.
            for (int i = 0; i < Comics.Length; i++)
            {
                var panel = Node("Comic" + i, menu.transform).AddComponent<ComicSelectPanel>();
                panel.ComicUnlockItemID = Items.Id(0x22 + i);
                panel.Screenshot = Img("Screenshot", panel.transform);
                panel.QuestionMark = Label("QuestionMark", panel.transform, "?");
                // The question mark starts hidden, and the name key is "Comic_" followed by the
                // comic's scene name.
                panel.QuestionMark.gameObject.SetActive(false);
                panel.NameLabel = Localized("ComicName", panel.transform, "Comic_" + Comics[i]);
                panel.DescriptionLabel = Localized("ComicDescription", panel.transform);
                // The lambda captures this per-iteration copy. Capturing i would read its final
                // value, 5, on every click, which is past the end of Comics.
                string key = Comics[i];
                panel.ReadButton = Button("Read" + key, panel.transform, () => menu.PlayComic(key));
            }
            // The back button sits on the menu root, outside the comic panels.
            Button("ComicSelectBackButton", menu.transform, menu.Close);
        }
    }
}
