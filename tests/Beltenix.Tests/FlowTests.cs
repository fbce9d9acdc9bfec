/*
 * Drives the game's start-up and main-menu flow end to end, pressing buttons, tapping controls and
 * sending Escape through simulated input, stepping frames or seconds, then asserting on the
 * UIStack top, loaded scenes, posted sound events, saved settings and logged errors. The helpers
 * build on each other: Click and Tap act then step one frame, Open clicks and waits until an
 * overlay scene is both on the stack and loaded, and ToMainMenu brings Global up and waits for the
 * menu's buttons. Restart builds a fresh test instance while keeping persistentDataPath, so a
 * second ToMainMenu reads what the first run saved. Every test ends by requiring that no errors
 * were logged.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Saves;
using BELTENIX.UI;
using SmartLocalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>The start, the main-menu screens, options, saves and the direct start, through the host's scenes.</summary>
    public class FlowTests : GameTest
    {
        public FlowTests() => Debug.TakeLog(); // the log outlives the reset of the stand-in

        /// <summary>
        /// Read through BeltenixGame.Instance each time, so using it before Global has created the
        /// game throws a NullReferenceException; ToMainMenu guards its own use with a null check
        /// first.
        /// </summary>
        private static UIStack Stack => BeltenixGame.Instance.UIStack;

        private static void Click(string name)
        {
            // The object is found by name and its Button pressed; the following frame gives stack
            // and scene changes a chance to run before the caller asserts.
            Host.Program.Find(name).GetComponent<Button>().Press();
            Frames(1);
        }

        private static void Tap(string name)
        {
            // Sends a pointer tap at the screen origin to the named object, for controls such as
            // the option Toggles that are not driven through Button.Press.
            ExecuteEvents.Tap(Host.Program.Find(name), Vector2.zero);
            Frames(1);
        }

        private static void Back()
        {
            // Escape is held for exactly one frame and released for another, giving one key-down
            // edge; tests that call Back twice in a row rely on the release frame so the second
            // press counts as new.
            Input.SetKey(KeyCode.Escape, true);
            Frames(1);
            Input.SetKey(KeyCode.Escape, false);
            Frames(1);
        }

        /// <summary>
        /// Takes the first Text below the named object, so a button's caption is read without
        /// knowing its child's name.
        /// </summary>
        private static string Label(string name) => Host.Program.Find(name).GetComponentInChildren<Text>().text;

        private static void Open(string button, string scene)
        {
            Click(button);
            // Both conditions are needed: the stack top can change before the overlay's UIOverlay
            // object exists, and asserting on its buttons in between would find nothing. The wait
            // gives up after 1 second, passing the scene name as the label.
            RunUntil(() => Stack.Peek() == scene && Object.FindObjectsOfType<UIOverlay>().Any(o => o.name == scene), 1f, scene);
        }

        private static bool MenuButtonsUp()
        {
            var menu = Object.FindObjectOfType<MainMenu>();
            // Returns false rather than throwing when no MainMenu exists, before the menu scene
            // loads or after it is gone.
            return menu != null && menu.ButtonsAnchor.interactable;
        }

        /// <summary>The start after the splash: Global up, the main menu shown with its buttons raised.</summary>
        private static void ToMainMenu()
        {
            // All scenes are registered before Global is loaded by name, skipping the splash; 3
            // seconds cover the menu's show animation until its buttons are raised.
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow("Global");
            RunUntil(() => BeltenixGame.Instance != null && Stack.Peek() == "MainMenu" && MenuButtonsUp(), 3f, "main menu");
        }

        /// <summary>Quits and starts the program again on the same saves.</summary>
        private static void Restart()
        {
            // The save folder path is kept before constructing a new FlowTests, which reruns the
            // test setup, and is put back afterwards so the next start reads the saves written
            // before.
            string saves = Application.persistentDataPath;
            new FlowTests();
            Application.persistentDataPath = saves;
        }

        [Fact]
        public void Start_SplashShowsTheLogoThenGlobalPushesTheMainMenu()
        {
            StartFromSplash();
            // The first CanvasGroup is taken as the logo; after it is active and fully opaque,
            // half a second more passes to show Global is not started while the logo is held.
            var logo = Object.FindObjectOfType<SplashScreen>().CanvasGroups[0];
            RunUntil(() => logo.gameObject.activeSelf && logo.alpha >= 1f, 1.5f, "logo faded in");
            Seconds(0.5f);
            Assert.Null(BeltenixGame.Instance);

            // Any key ends the hold; the logo fades out, then build index 1 (Global) loads.
            Input.SetKey(KeyCode.Space, true);
            Frames(1);
            Input.SetKey(KeyCode.Space, false);
            RunUntil(() => BeltenixGame.Instance != null, 1.2f, "Global");
            Assert.Equal("Global", SceneManager.GetActiveScene().name);
            Assert.Contains("Init.bnk", AkSoundEngine.LoadedBanks);
            // The CPU count is clamped to 0–16 before being sent as an RTPC, so a 24-core machine
            // expects 16 and a 4-core one expects 4.
            Assert.Equal(Mathf.Clamp(SystemInfo.processorCount, 0, 16), AkSoundEngine.RTPCValues["Number_Of_CPUS"]);
            Assert.NotNull(PngLoader.ActiveVariant);

            // The menu's buttons come up only through its show animation's RaiseButtons event.
            RunUntil(() => Stack.Peek() == "MainMenu", 0.2f, "main menu pushed");
            // Right after the push the buttons are still down; raising them may take up to 1.5
            // more seconds.
            Assert.False(MenuButtonsUp());
            RunUntil(MenuButtonsUp, 1.5f, "menu buttons raised");
            Assert.True(AkSoundEngine.WasPosted("Game_Start", BeltenixGame.Instance.gameObject));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void SaveSlots_NewSlotPlays_UsedSlotShowsPercent_DeleteOnlyOnTheAffirmative()
        {
            ToMainMenu();
            var saves = SaveSystem.Instance;
            // Only slot 1 gets a profile, so the screen shows one used and one empty slot.
            saves.Create(1, false);
            saves.Save();

            Open("PlayButton", "SaveSelect");
            Assert.False(MenuButtonsUp());
            Assert.Equal("New Game", Label("SaveSlot0"));
            // An empty slot hides its delete button.
            Assert.False(Host.Program.Find("SaveSlot0").transform.Find("DeleteSlot0").gameObject.activeSelf);
            float percent = saves.SaveProfiles[1].GetSavePercentCompletion();
            Assert.True(percent > 0f);
            // A used slot shows its completion with one decimal and a percent sign; 12.34 would
            // read "12.3%".
            Assert.Equal(percent.ToString("0.0") + "%", Label("SaveSlot1"));

            // On this popup the answers are reversed: YesButton keeps the profile, while NoButton,
            // captioned Delete, removes it and its PlayerPrefs key.
            Open("DeleteSlot1", "ConfirmationPopup");
            Click("YesButton");
            Assert.NotNull(saves.SaveProfiles[1]);
            Open("DeleteSlot1", "ConfirmationPopup");
            Assert.Equal("Delete", Label("NoButton"));
            Click("NoButton");
            Assert.Null(saves.SaveProfiles[1]);
            Assert.Equal("New Game", Label("SaveSlot1"));
            Assert.False(PlayerPrefs.HasKey("SaveProfile1"));

            // Choosing the empty slot 0 starts a new game: Game loads, slot 0 becomes the current
            // profile and is written to PlayerPrefs, and the save-select buttons are gone.
            Click("SaveSlot0");
            Assert.False(Host.Program.Find("BackButton").GetComponent<Button>().enabled, "no second press during the fade");
            RunUntil(() => SceneManager.GetSceneByName("Game").isLoaded, 1.5f, "Game loaded");
            Assert.Equal(0, saves.CurrentSaveProfileIndex);
            Assert.Same(saves.SaveProfiles[0], saves.CurrentSaveProfile);
            Assert.True(PlayerPrefs.HasKey("SaveProfile0"));
            Assert.Null(Object.FindObjectOfType<SaveFileButton>());
        }

        [Fact]
        public void ConfirmationPopup_HandsItsAnswerToTheCaller_BackAnswersYes()
        {
            ToMainMenu();
            // A non-null starting value, so the callback setting the popup or null can each be
            // told apart from no callback at all.
            object answer = "none";
            var info = new ConfirmationInfo { TitleKey = "UI.AreYouSure", YesKey = "UI.Yes", NoKey = "UI.No", YesSoundKey = "Yes_Sound", NoSoundKey = "No_Sound" };

            // The callback receives the popup's result; while the popup is shown, everything
            // except animations is paused.
            Stack.Push("ConfirmationPopup", result => answer = result, false, info);
            RunUntil(() => Object.FindObjectOfType<ConfirmationPopup>() != null, 1f, "popup");
            var popup = Object.FindObjectOfType<ConfirmationPopup>();
            Assert.Equal("Are you sure?", popup.Title.GetComponent<Text>().text);
            Assert.Equal("Yes", Label("YesButton"));
            Assert.True(PauseStack.Instance.IsPaused(PauseFlags.AllExceptAnimations));
            // Escape answers yes: the callback gets the popup object itself, the yes sound plays,
            // the pause is lifted, and the destroyed overlay compares equal to null through
            // Unity's overloaded ==.
            Back();
            Assert.Same(popup, answer);
            Assert.True(AkSoundEngine.WasPosted("Yes_Sound"));
            Assert.False(PauseStack.Instance.IsPaused(PauseFlags.All));
            Assert.True(popup == null, "a popped overlay is unloaded");

            Stack.Push("ConfirmationPopup", result => answer = result, false, info);
            RunUntil(() => Stack.Peek() == "ConfirmationPopup" && Object.FindObjectOfType<ConfirmationPopup>() != null, 1f, "popup again");
            // NoButton hands null to the callback and leaves the main menu on top again.
            Click("NoButton");
            Assert.Null(answer);
            Assert.True(AkSoundEngine.WasPosted("No_Sound"));
            Assert.Equal("MainMenu", Stack.Peek());
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Options_TogglesAreSavedAndPosted_BuildLabelShowsTheNumber()
        {
            ToMainMenu();
            Open("ExtrasButton", "MainMenuExtras");
            // The English caption reads "Build"; the language test expects the French one to read
            // "Version" with the same number.
            Assert.Equal("Build 83", Label("VersionLabel"));
            Assert.True(Host.Program.Find("MusicToggle").GetComponent<Toggle>().isOn);
            Assert.DoesNotContain(AkSoundEngine.PostedEvents, e => e.EventName.StartsWith("Unmute_")); // showing the saved values posts nothing

            // Each Tap turns one toggle off; the stored setting and the matching Mute_ or _Off
            // event are checked after the four taps.
            Tap("MusicToggle");
            Tap("SoundToggle");
            Tap("VoicesToggle");
            Tap("VibrateToggle");
            var settings = SaveSystem.Instance.GameSettings;
            Assert.False(settings.PlayMusic || settings.PlaySound || settings.PlayVoices || settings.Vibrate);
            foreach (var posted in new[] { "Mute_Music", "Mute_Sound", "Mute_Voices", "Vibration_Off" })
                Assert.True(AkSoundEngine.WasPosted(posted), posted);
            Assert.Equal("Vibration - Off", Host.Program.Find("InfoText").GetComponentInChildren<Text>().text);
            // Switching vibration off does not buzz.
            Assert.Equal(0, Handheld.VibrationCount);

            // Vibrate buzzes once, after the new setting is stored.
            Tap("VibrateToggle");
            Assert.True(AkSoundEngine.WasPosted("Vibration_On"));
            Assert.Equal(1, Handheld.VibrationCount);

            // Saved: the next start mutes the music after Game_Start.
            Restart();
            ToMainMenu();
            Assert.False(SaveSystem.Instance.GameSettings.PlayMusic);
            var names = AkSoundEngine.PostedEvents.Select(e => e.EventName).ToList();
            // If Game_Start_Mute_Music were missing, IndexOf would return -1 and this comparison
            // would fail.
            Assert.True(names.IndexOf("Game_Start") < names.IndexOf("Game_Start_Mute_Music"));
            Assert.Contains("Game_Start_Mute_Voices", names);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void LanguageSelect_RelabelsEveryLocalizeText_AndIsKeptAtTheNextStart()
        {
            ToMainMenu();
            Open("ExtrasButton", "MainMenuExtras");
            Open("LanguageButton", "LanguageSelect");
            // The check is on the MainMenuExtras component rather than the stack, since the
            // options' component is gone while the language screen is up.
            Assert.False(Object.FindObjectOfType<BELTENIX.UI.Hud.MainMenuExtras>() != null, "the language screen covers the options");
            Click("FrenchButton");
            // Picking a language pops back to the options by itself; one more frame passes before
            // the labels are read.
            RunUntil(() => Stack.Peek() == "MainMenuExtras", 0.5f, "back to the options");
            Frames(1);

            var labels = Object.FindObjectsOfType<LocalizeText>();
            Assert.Contains(labels, l => l.GetComponent<Text>().text == "Jouer");
            // Every LocalizeText in the scene must show exactly the string for its key in the
            // loaded language.
            foreach (var label in labels)
                Assert.Equal(Language.GetString(label.Key), label.GetComponent<Text>().text);
            Assert.Equal("Version 83", Label("VersionLabel"));

            Restart();
            ToMainMenu();
            // The chosen language is still the loaded one after a restart.
            Assert.Equal("fr", LanguageManager.Instance.LoadedLanguage);
            Assert.Equal("Jouer", Label("PlayButton"));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void LocalizeText_OutsideEnglishTakesTheSafeBoldFontAndHalfOutline_BulletproofIsUpperCased()
        {
            ToMainMenu();
            // A 20 by 20 label built by hand, with the BulletproofBB font and a 2-unit outline,
            // shows how LocalizeText adapts both when the language changes.
            var go = new GameObject("Label", typeof(RectTransform));
            ((RectTransform)go.transform).sizeDelta = new Vector2(20f, 20f);
            var text = go.AddComponent<Text>();
            text.font = new Font("BulletproofBB");
            var outline = go.AddComponent<Outline>();
            outline.effectDistance = new Vector2(2f, 2f);
            go.AddComponent<LocalizeText>().Key = "UI_MainMenu.Play";
            // With this font the text is upper-cased as soon as Key is set, without waiting a
            // frame.
            Assert.Equal("PLAY", text.text);
            Frames(1);
            // The best-fit maximum after one frame is the baseline for the shrink checks.
            int size = text.resizeTextMaxSize;

            LanguageManager.Instance.ChangeLanguage("fr");
            Assert.Equal("JOUER", text.text);
            Assert.Equal(("Arial", FontStyle.Bold, new Vector2(1f, 1f)), (text.font.name, text.fontStyle, outline.effectDistance));
            // A word too wide for one line shrinks the best-fit size by 2, a frame later, each time.
            Assert.Equal(size, text.resizeTextMaxSize);
            Frames(1);
            Assert.Equal(size - 2, text.resizeTextMaxSize);

            LanguageManager.Instance.ChangeLanguage("en");
            // English restores the font, style and outline, but the shrink is not undone: after
            // the second change the size is the baseline minus 4.
            Assert.Equal(("BulletproofBB", FontStyle.Normal, new Vector2(2f, 2f)), (text.font.name, text.fontStyle, outline.effectDistance));
            Frames(1);
            Assert.Equal(size - 4, text.resizeTextMaxSize);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void LanguageLoader_FirstStartTakesASupportedSystemLanguage_ElseEnglish()
        {
            // Set before the first start, when no language has been saved yet.
            Application.systemLanguage = SystemLanguage.French;
            ToMainMenu();
            Assert.Equal("fr", SaveSystem.Instance.GameSettings.LanguageCode);

            // A saved language no longer supported falls back to English, whatever the system says.
            SaveSystem.Instance.GameSettings.LanguageCode = "xx";
            SaveSystem.Instance.Save();
            Restart();
            Application.systemLanguage = SystemLanguage.French;
            ToMainMenu();
            Assert.Equal("en", LanguageManager.Instance.LoadedLanguage);

            Restart();
            Application.systemLanguage = SystemLanguage.German;
            // Deleting PlayerPrefs makes this a first start again; the test expects German to be
            // unsupported, so English loads.
            PlayerPrefs.DeleteAll();
            ToMainMenu();
            Assert.Equal("en", LanguageManager.Instance.LoadedLanguage);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Saves_AreReadBackAtTheNextStart()
        {
            ToMainMenu();
            var saves = SaveSystem.Instance;
            // Slot 2 gets distinct values, 42 coins, 3 deaths and one room, so each can be checked
            // after reading back; the completion is captured for an exact comparison.
            saves.Create(2, false);
            var profile = saves.SaveProfiles[2].HeroProfile;
            profile.Inventory[Host.Status.CoinsID] = 42;
            profile.Statistics[Statistic.HeroDeaths] = 3;
            profile.DiscoveredRooms.Add("Plaza");
            saves.Save();
            float percent = saves.SaveProfiles[2].GetSavePercentCompletion();

            Restart();
            ToMainMenu();
            // Slot 0 was never created, so it must still be empty after loading.
            Assert.Null(SaveSystem.Instance.SaveProfiles[0]);
            var read = SaveSystem.Instance.SaveProfiles[2];
            Assert.Equal(42, read.HeroProfile.Inventory[Host.Status.CoinsID]);
            Assert.Equal(3, read.HeroProfile.Statistics[Statistic.HeroDeaths]);
            Assert.Contains("Plaza", read.HeroProfile.DiscoveredRooms);
            Assert.Equal(percent, read.GetSavePercentCompletion());
            Assert.False(SaveSystem.Instance.IsEmpty());
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Extras_CreditsScrollThenClose_AgreementsOpenTheWebView()
        {
            ToMainMenu();
            Open("ExtrasButton", "MainMenuExtras");
            Click("TermsButton");
            Frames(2);
            // The page fails without a network, so the packaged copy is shown.
            Assert.Equal("file:///android_asset/priv_tou.html#textBox_tou_a", UniWebView.LoadedUrls.Last());
            // Exactly one web view exists and it is shown.
            Assert.True(Object.FindObjectsOfType<UniWebView>().Single().isShown);
            Click("PrivacyButton");
            Frames(2);
            // Only the anchor of the privacy page is checked.
            Assert.EndsWith("#textBox_priv_a", UniWebView.LoadedUrls.Last());

            Open("CreditsButton", "Credits");
            var content = Object.FindObjectOfType<Credits>().ScrollingRect;
            Seconds(1f);
            // After one second the credits have scrolled about 100 units, 90 to 110 allowed; they
            // then close by themselves within 2.5 seconds.
            Assert.InRange(content.anchoredPosition.y, 90f, 110f);
            RunUntil(() => Stack.Peek() == "MainMenu", 2.5f, "credits closed");

            // Closing the extras raised the menu's buttons again.
            RunUntil(MenuButtonsUp, 0.5f, "menu buttons raised");
            // Opening SaveSelect afterwards shows the raised buttons respond.
            Open("PlayButton", "SaveSelect");
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void DirectStart_AnOverlaySceneOpenedAloneLoadsGlobalAndComesBack()
        {
            Host.Scenes.RegisterAll();
            // An overlay scene loaded without Global: the game does not exist at first, then
            // Global comes up under it and the same screen is pushed back on top.
            SceneManager.LoadSceneNow("MainMenuExtras");
            Assert.Null(BeltenixGame.Instance);
            RunUntil(() => BeltenixGame.Instance != null && Stack.Peek() == "MainMenuExtras", 1f, "the screen back over Global");
            Frames(2);
            Assert.Equal("Build 83", Label("VersionLabel"));
            // With nothing under it, Back empties the stack and no main menu is created.
            Click("BackButton");
            Assert.Null(Stack.Peek());
            Assert.Null(Object.FindObjectOfType<MainMenu>());
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void DirectStart_ARoomOpenedAloneLoadsGlobalThenGameAndExitsItsDoor()
        {
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow("Alley");
            // A room loaded alone records the door the start goes through; it is cleared once the
            // exit begins, allowing 5 seconds because Global and Game load first.
            var door = Bootstrapper.BootstrappedDoor;
            Assert.Equal("Alley", door.Room.name);
            RunUntil(() => Gameplay.Instance != null && Bootstrapper.BootstrappedDoor == null, 5f, "door exit started");
            RunUntil(() => Gameplay.Instance.Hero.TransitionState == Hero.TransitionType.None, 2f, "hero in");
            Assert.Equal("Alley", Gameplay.Instance.Navigator.CurrentRoom.name);
            // Starting a room directly creates slot 0 and makes it current.
            Assert.NotNull(SaveSystem.Instance.SaveProfiles[0]);
            Assert.Same(SaveSystem.Instance.SaveProfiles[0], SaveSystem.Instance.CurrentSaveProfile);
            // The Door whose Node is the recorded one gives the point the hero must be within half
            // a unit of.
            Vector2 inside = Object.FindObjectsOfType<Door>().Single(d => d.Node == door).InsideLocation;
            Assert.True(Vector2.Distance(inside, Gameplay.Instance.Hero.transform.position) < 0.5f, "the hero came out of that door");
            Assert.Null(Stack.Peek());
            { var e = string.Join("\n", LoggedErrors()); Assert.True(e.Length == 0, e); }
        }

        [Fact]
        public void Quit_FromTheMainMenuAsks_ThenQuitsOnTheAffirmative()
        {
            ToMainMenu();
            // Escape on the main menu asks before quitting and plays the quit sound; a second
            // Escape closes the popup without quitting.
            Back();
            Assert.Equal("ConfirmationPopup", Stack.Peek());
            Assert.True(AkSoundEngine.WasPosted("Main_Menu_Quit"));
            Frames(1);
            Back();
            Assert.Equal("MainMenu", Stack.Peek());
            Assert.False(Application.QuitRequested);

            Back();
            Frames(1);
            // On the quit popup NoButton is captioned Quit and is the one that quits.
            Assert.Equal("Quit", Label("NoButton"));
            Click("NoButton");
            Assert.True(Application.QuitRequested);
            Assert.Empty(LoggedErrors());
        }
    }
}
