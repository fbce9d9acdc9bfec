/*
 * Registers the builders for the menu-flow scenes, along with the data assets those scenes and the
 * save system load. RegisterFlow first runs RegisterFlowAssets, which registers the new-game and
 * driving save profiles, an empty drop table and the level-select button prefab. It then hands
 * SceneManager a builder for each scene name. Overlay scenes start from Overlay, which adds a
 * Bootstrapper and a root named after the scene. The helpers at the end chain together: AddButton
 * and AddToggle call Localized, which calls Label, which calls UiObject, so every control carries
 * a localized "Label" child. Item lookups read the item database file lazily and cache it.
 */
using System;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Items.Drops;
using BELTENIX.Saves;
using BELTENIX.UI;
using BELTENIX.UI.Hud;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    // The flow's scenes: splash, Global, the main-menu overlays, the loading screen and "Empty".
    // Names a player drives them by (`click <button>`, `tap <toggle>`, `key Escape` = device back):
    //   MainMenu           PlayButton, ExtrasButton; back asks to quit
    //   SaveSelect         SaveSlot0..2 (play the slot), DeleteSlot0..2 (used slots only), BackButton
    //   ConfirmationPopup  YesButton (its Yes: "Cancel" for quit/delete), NoButton (its No: the affirmative "Quit"/"Delete"); back = Yes
    //   MainMenuExtras     the options: tap MusicToggle, SoundToggle, VoicesToggle, VibrateToggle; VersionLabel;
    //                      LanguageButton, GameCenterButton, CreditsButton, RateButton, MoreGamesButton, TermsButton, PrivacyButton, BackButton
    //   LanguageSelect     EnglishButton, FrenchButton, BackButton
    //   Credits            scrolls, then closes itself; back closes it
    public static partial class Scenes
    {
        static partial void RegisterFlow()
        {
            // Runs before the scenes so the resources exist first; it also clears the cached
            // database, so this registration reads the item file afresh.
            RegisterFlowAssets();
            SceneManager.RegisterScene("Splash", () =>
            {
                // The splash has a single canvas group, holding the logo image.
                var splash = new GameObject("Splash").AddComponent<SplashScreen>();
                var logo = UiObject("Logo", splash.transform).AddComponent<CanvasGroup>();
                logo.gameObject.AddComponent<Image>().sprite = BlankSprite("Logo", 512, 256);
                splash.CanvasGroups = new[] { logo };
            });
            SceneManager.RegisterScene("Global", () =>
            {
                var root = new GameObject("Global");
                root.AddComponent<BeltenixGame>();
                root.AddComponent<LanguageLoader>();
                root.AddComponent<UpsightIntegration>();
                root.AddComponent<FreeWheelAdCallback>();
                root.AddComponent<EventSystem>();
                var transitions = UiObject("Transitions", root.transform).AddComponent<Transitions>();
                ((RectTransform)transitions.transform).sizeDelta = new Vector2(Screen.width, Screen.height); // the screen-filling canvas
                // The fade image and the two bars are children of the transitions canvas, so they
                // share its screen size.
                transitions.Fade = UiObject("Fade", transitions.transform).AddComponent<Image>();
                transitions.BarTop = UiObject("BarTop", transitions.transform).GetComponent<RectTransform>();
                transitions.BarBottom = UiObject("BarBottom", transitions.transform).GetComponent<RectTransform>();
            });
            SceneManager.RegisterScene("MainMenu", BuildMainMenu);
            SceneManager.RegisterScene("SaveSelect", BuildSaveSelect);
            SceneManager.RegisterScene("ConfirmationPopup", () =>
            {
                var popup = Overlay<ConfirmationPopup>("ConfirmationPopup");
                // Title and message get no key here; Label gives them empty text until something
                // sets a key.
                popup.Title = Localized(popup.transform, "Title", null);
                popup.Message = Localized(popup.transform, "Message", null);
                // GetComponentInChildren finds the LocalizeText that AddButton put on the button's
                // "Label" child; both buttons start with an empty key.
                popup.YesLabel = AddButton(popup.transform, "YesButton", popup.Yes, "").GetComponentInChildren<LocalizeText>();
                popup.NoLabel = AddButton(popup.transform, "NoButton", popup.No, "").GetComponentInChildren<LocalizeText>();
            });
            SceneManager.RegisterScene("MainMenuExtras", BuildExtras);
            SceneManager.RegisterScene("Credits", () =>
            {
                var credits = Overlay<Credits>("Credits");
                credits.ScrollingRect = UiObject("Content", credits.transform).GetComponent<RectTransform>();
                // The scrolling content is 800 by 300 and holds the localized title and thanks
                // text.
                credits.ScrollingRect.sizeDelta = new Vector2(800f, 300f);
                Localized(credits.ScrollingRect, "Title", "UI.Credits.Title");
                Localized(credits.ScrollingRect, "Thanks", "UI.Credits.Thanks");
            });
            SceneManager.RegisterScene("LanguageSelect", () =>
            {
                var menu = Overlay<LanguageSelectMenu>("LanguageSelect");
                Localized(menu.transform, "Title", "UI.Language.Title");
                // The buttons pass the language codes "en" and "fr" to ChangeLanguage.
                AddButton(menu.transform, "EnglishButton", () => menu.ChangeLanguage("en"), "UI.Language.English");
                AddButton(menu.transform, "FrenchButton", () => menu.ChangeLanguage("fr"), "UI.Language.French");
                AddButton(menu.transform, "BackButton", menu.Close, "UI.Back");
            });
            SceneManager.RegisterScene("LoadingScreen", () =>
            {
                var overlay = Overlay<UIOverlay>("LoadingScreen");
                // Closing on the back key is turned off for this overlay only.
                overlay.CloseOnBack = false;
                var selector = UiObject("Background", overlay.transform).AddComponent<LoadingBackgroundSelector>();
                // Both backgrounds start inactive; InactiveImage disables each as soon as it is
                // made.
                selector.BackgroundOld = InactiveImage(selector.transform, "BackgroundOld");
                selector.BackgroundNew = InactiveImage(selector.transform, "BackgroundNew");
                selector.Logo = UiObject("Logo", selector.transform).GetComponent<RectTransform>();
                selector.FinalQuest = new Inventory();
                // An inventory holding one of the final-quest item, looked up through the item
                // database.
                selector.FinalQuest[Item(FinalQuestID)] = 1;
                Localized(overlay.transform, "Label", "UI.Loading");
            });
            // An empty builder: the scene has no objects.
            SceneManager.RegisterScene("Empty", () => { });
        }

        #region Assets

        /// <summary>
        /// IDs of items in the shipped database, read through Item.
        /// </summary>
        private static readonly Guid HeroHeartContainerID = new Guid("00000004-0000-0000-0000-000000000000");
        private static readonly Guid HealthID = new Guid("00000005-0000-0000-0000-000000000000");
        private static readonly Guid FinalQuestID = new Guid("00000021-0000-0000-0000-000000000000");
        /// <summary>The first moves: punch, kicks, slam and throw (0b..10); the numbered super moves are earned.</summary>
        private static readonly int[] StartingMoves = { 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10 };

        /// <summary>
        /// Null until the first Item call; RegisterFlowAssets resets it on each registration.
        /// </summary>
        private static ItemDatabase assetDatabase;

        /// <summary>
        /// An item of the shipped database, for the data assets built here (the editor's assets hold items the same way);
        /// read apart from the game's own ItemDatabase.Instance, which LanguageLoader reads at start.
        /// </summary>
        private static ItemData Item(Guid id)
        {
            // Reads the database file only on the first call, then reuses it.
            if (assetDatabase == null) assetDatabase = ItemDatabase.ReadDatabase(GameUtil.StreamingAssetPath("itemdb"));
            return assetDatabase.GetItem(id);
        }

        private static void RegisterFlowAssets()
        {
            assetDatabase = null;
            var newGame = ScriptableObject.CreateInstance<SaveProfileContainer>();
            newGame.name = "NewGame";
            var inventory = newGame.Data.HeroProfile.Inventory = new Inventory(); // data only: the slot's own inventory clamps
            inventory[Item(HeroHeartContainerID)] = 12; // three hearts of four quarters
            // Health is set to the same 12 as the heart containers.
            inventory[Item(HealthID)] = 12;
            // Each of the six starting move numbers becomes an item ID, and the profile gets one
            // of each.
            foreach (int move in StartingMoves)
                inventory[Item(new Guid(move, 0, 0, new byte[8]))] = 1;
            Resources.Register(SaveSystem.NEW_SAVE_PROFILE_PATH, newGame);

            // The cheats' driving shortcut: a new game that also owns the car's parts (lane change, boost, gun, rockets).
            var driving = ScriptableObject.CreateInstance<SaveProfileContainer>();
            driving.name = "Driving";
            // The driving profile gets its own Inventory object, filled from the new game's
            // through Assign, so the parts added next are not set on the new-game inventory.
            driving.Data.HeroProfile.Inventory = new Inventory();
            driving.Data.HeroProfile.Inventory.Assign(inventory);
            // 0x1c to 0x1f inclusive gives four IDs, one for each of the four parts named above.
            for (int part = 0x1c; part <= 0x1f; part++)
                driving.Data.HeroProfile.Inventory[Item(new Guid(part, 0, 0, new byte[8]))] = 1;
            Resources.Register(BELTENIX.UI.Hud.Cheats.DRIVING_SAVE_PROFILE_PATH, driving);

            // Empty until the combat and items areas add their rows; DropManager reads it to save.
            Resources.Register(DropTable.DROP_TABLE_RESOURCE_PATH, ScriptableObject.CreateInstance<DropTable>());

            // The prefab gets a RectTransform and a Button first; its child "Text" label, made
            // inside the prefab scope, starts empty.
            var levelButton = Engine.NewPrefab("LevelSelectButton");
            levelButton.AddComponent<RectTransform>();
            levelButton.AddComponent<Button>();
            using (Engine.PrefabScope()) Label(levelButton.transform, "Text", null);
            Resources.Register("Prefabs/UI/LevelSelectButton", levelButton);
        }

        #endregion

        #region Overlays

        private static void BuildMainMenu()
        {
            // Overlay creates the Bootstrapper first, so the menu root comes after it.
            var menu = Overlay<MainMenu>("MainMenu");
            menu.QuitConfirmation = Confirmation("UI_MainMenu.QuitTitle", "UI_MainMenu.QuitMessage", "UI.Quit");
            menu.ButtonsAnchor = UiObject("Buttons", menu.transform).AddComponent<CanvasGroup>();
            menu.ButtonsAnchor.interactable = false; // until the show animation raises them
            // Both buttons sit under the anchor, so the group's interactable flag governs them
            // together.
            AddButton(menu.ButtonsAnchor.transform, "PlayButton", menu.ShowSaveFiles, "UI_MainMenu.Play");
            AddButton(menu.ButtonsAnchor.transform, "ExtrasButton", menu.OpenMainMenuExtras, "UI_MainMenu.Extras");

            // The show animation ends by raising the buttons (MainMenu.RaiseButtons has no caller in code).
            var show = new AnimationClip { name = "Show", length = 0.5f };
            // The event fires at 0.4 s into the 0.5 s clip, just before it ends.
            show.AddEvent(new AnimationEvent { functionName = "RaiseButtons", time = 0.4f });
            var controller = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Hidden", isLooping = true }, show } };
            // The "shown" bool picks the state: true plays Show, false goes to the looping Hidden
            // clip.
            controller.AddTransition("shown", true, "Show");
            controller.AddTransition("shown", false, "Hidden");
            menu.gameObject.AddComponent<Animator>().runtimeAnimatorController = controller;
        }

        private static void BuildSaveSelect()
        {
            var overlay = Overlay<UIOverlay>("SaveSelect");
            Localized(overlay.transform, "Title", "UI_MainMenu.SelectSave");
            // One slot per save profile, each numbered by SaveIndex, which names its SaveSlot and
            // DeleteSlot objects.
            for (int i = 0; i < SaveSystem.SAVE_PROFILE_COUNT; i++)
            {
                var slot = UiObject("SaveSlot" + i, overlay.transform).AddComponent<SaveFileButton>();
                slot.SaveIndex = i;
                // The slot's own Button calls Select; the delete button is a child with its own
                // listener.
                slot.gameObject.AddComponent<Button>().onClick.AddListener(slot.Select);
                slot.DescriptionLabel = Label(slot.transform, "Label", null);
                slot.DeleteButton = AddButton(slot.transform, "DeleteSlot" + i, slot.Delete, "UI_MainMenu.Delete");
                // Each slot gets its own confirmation, whose affirmative "UI.Delete" is carried as
                // the No answer.
                slot.DeleteConfirmation = Confirmation("UI_MainMenu.DeleteTitle", "UI_MainMenu.DeleteMessage", "UI.Delete");
            }
            AddButton(overlay.transform, "BackButton", overlay.Close, "UI.Back");
        }

        private static void BuildExtras()
        {
            var extras = Overlay<MainMenuExtras>("MainMenuExtras");
            // The Terms and Privacy buttons call Agreements on the same object, not
            // MainMenuExtras.
            var agreements = extras.gameObject.AddComponent<Agreements>();
            Localized(extras.transform, "Title", "UI.Option.Options");
            extras.MusicToggle = AddToggle(extras.transform, "MusicToggle", extras.ToggleMusic, "UI.Option.Music");
            extras.SoundEffectsToggle = AddToggle(extras.transform, "SoundToggle", extras.ToggleSoundEffects, "UI.Option.SoundEffects");
            extras.VoiceOverToggle = AddToggle(extras.transform, "VoicesToggle", extras.ToggleVoiceOvers, "UI.Option.VoiceOvers");
            extras.VibrateToggle = AddToggle(extras.transform, "VibrateToggle", extras.ToggleVibration, "UI.Option.Vibration");
            extras.VersionLabel = Label(extras.transform, "VersionLabel", null);
            // The fader sits on the InfoText parent, while the label is its "Text" child.
            var info = UiObject("InfoText", extras.transform);
            Label(info.transform, "Text", null);
            extras.InfoTextFader = info.AddComponent<InfoTextFader>();
            AddButton(extras.transform, "LanguageButton", extras.OpenLanguageSelectScreen, "UI.Option.Language");
            AddButton(extras.transform, "GameCenterButton", extras.OpenGameCenter, "UI.Option.GameCenter");
            AddButton(extras.transform, "CreditsButton", extras.PlayCredits, "UI.Extras.Credits");
            AddButton(extras.transform, "RateButton", extras.RateThisGame, "UI.Extras.RateGame");
            AddButton(extras.transform, "MoreGamesButton", extras.MoreTallaVexGames, "UI.Extras.MoreGames");
            AddButton(extras.transform, "TermsButton", agreements.OpenTermsOfUse, "UI.Extras.TermsOfUse");
            AddButton(extras.transform, "PrivacyButton", agreements.OpenPrivacyPolicy, "UI.Extras.PrivacyPolicy");
            AddButton(extras.transform, "BackButton", extras.Close, "UI.Back");
        }

        /// <summary>
        /// An overlay scene's root, named after the scene, with a Bootstrapper of its own (woken first) so that the
        /// scene opened directly brings up Global and comes back to it.
        /// </summary>
        private static T Overlay<T>(string sceneName) where T : UIOverlay
        {
            // The Bootstrapper is a separate root object, created before the overlay root.
            new GameObject("Bootstrapper").AddComponent<Bootstrapper>().RequiresGameplay = false;
            // A null parent leaves the overlay at the scene's root.
            var overlay = UiObject(sceneName, null).AddComponent<T>();
            overlay.CurrentSceneName = sceneName;
            return overlay;
        }

        /// <summary>The popups' callers act on a null answer, which No gives: the affirmative label goes in NoKey.</summary>
        private static ConfirmationInfo Confirmation(string titleKey, string messageKey, string affirmativeKey)
            => new ConfirmationInfo { TitleKey = titleKey, MessageKey = messageKey, YesKey = "UI.Cancel", NoKey = affirmativeKey };

        #endregion

        #region UI parts

        private static GameObject UiObject(string name, Transform parent)
        {
            // The RectTransform is given at creation, so every UI object has one before anything
            // else is added.
            var go = new GameObject(name, typeof(RectTransform));
            // SetParent with false keeps the new object's local values under the parent.
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        private static Text Label(Transform parent, string name, string text)
        {
            var label = UiObject(name, parent).AddComponent<Text>();
            // Each label gets a new Font object created by name.
            label.font = new Font("Kimberley");
            // A null text becomes the empty string, as for every Localized label.
            label.text = text ?? "";
            return label;
        }

        private static LocalizeText Localized(Transform parent, string name, string key)
        {
            // The label starts empty; the key, which may be null as in the popup, goes on the
            // added LocalizeText.
            var localize = Label(parent, name, null).gameObject.AddComponent<LocalizeText>();
            localize.Key = key;
            return localize;
        }

        private static Button AddButton(Transform parent, string name, UnityAction onClick, string labelKey)
        {
            var button = UiObject(name, parent).AddComponent<Button>();
            // Attaches the caller's action, then adds the localized "Label" child that the popup
            // looks up.
            button.onClick.AddListener(onClick);
            Localized(button.transform, "Label", labelKey);
            return button;
        }

        private static Toggle AddToggle(Transform parent, string name, UnityAction<bool> onChange, string labelKey)
        {
            var toggle = UiObject(name, parent).AddComponent<Toggle>();
            var flip = toggle.gameObject.AddComponent<FlipToggle>();
            flip.DisabledX = UiObject("DisabledX", toggle.transform).AddComponent<Image>();
            // The image update is registered before the caller's handler, so on a change it is
            // called first.
            toggle.onValueChanged.AddListener(flip.UpdateImage);
            toggle.onValueChanged.AddListener(onChange);
            Localized(toggle.transform, "Label", labelKey);
            return toggle;
        }

        private static Image InactiveImage(Transform parent, string name)
        {
            var image = UiObject(name, parent).AddComponent<Image>();
            // Disabled right after creation, so the image starts hidden.
            image.gameObject.SetActive(false);
            return image;
        }

        #endregion
    }
}
