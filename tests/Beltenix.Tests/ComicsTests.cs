/*
 * Tests comics and the driving-free comic pieces by running the game from the test side. Begin
 * starts a game and waits for an idle, controllable hero. Comics are then reached three ways: by
 * walking into a trigger, by talking to an NPC, or from the pause menu's comic select screen.
 * Input goes through the host's fake Input and through pointer events sent to TouchPanel, and time
 * moves only through Frames, Seconds and RunUntil. Most checks read the UI stack's top name, the
 * Entities pause flag and the hero's inventory. The last tests build PngLoader, ComicSlidable,
 * TouchController and ComicProjectile objects directly, with no game started.
 */
using System.Linq;
using BELTENIX;
using BELTENIX.Saves;
using BELTENIX.UI;
using BELTENIX.UI.Comics;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>Comics, their pieces and mini-games, the comic select screen and PNG loading.</summary>
    public class ComicsTests : GameTest
    {
        /// <summary>
        /// Name on top of the UI stack; tests waiting for Top == null expect it to be null once
        /// nothing is open.
        /// </summary>
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        private static Hero Hero => Gameplay.Instance.Hero;

        /// <summary>
        /// Looks the object up by name through Program.Find and returns its component of type T.
        /// </summary>
        private static T Find<T>(string name) where T : Component => Program.Find(name).GetComponent<T>();

        /// <summary>
        /// True while any Comic component exists, so it tells when a comic has been built or torn
        /// down.
        /// </summary>
        private static bool ComicUp => Object.FindObjectOfType<Comic>() != null;

        /// <summary>
        /// Only the Entities flag is read: a comic or menu counts as pausing when it stops
        /// entities.
        /// </summary>
        private static bool Paused => PauseStack.Instance.IsPaused(PauseFlags.Entities);

        private static void Begin()
        {
            // Up to 3 s for the hero to reach Idle with the HUD pause button enabled, so later
            // input reaches a controllable hero.
            var hero = StartGame();
            RunUntil(() => Status.StateName(hero) == "Idle" && Gameplay.Instance.Hud.PauseButton.enabled, 3f, "hero in");
        }

        /// <summary>
        /// A comic's inventory item is FirstComicItem plus the key's index in Comics.Keys: the
        /// third key gives FirstComicItem + 2. Setting the count to 1 makes the hero own it.
        /// </summary>
        private static void Own(string comic) => Hero.HeroProfile.Inventory[Items.Id(Comics.FirstComicItem + System.Array.IndexOf(Comics.Keys, comic))] = 1;

        private static void Click(string name)
        {
            Find<Button>(name).Press();
            // One frame so the press has taken effect before the caller reads the UI stack.
            Frames(1);
        }

        private static void Back()
        {
            // Escape held for one frame and released for one, so the game sees a single press.
            Input.SetKey(KeyCode.Escape, true);
            Frames(1);
            Input.SetKey(KeyCode.Escape, false);
            Frames(1);
        }

        /// <summary>The hero turned left, one unit right of the NPC, punches: that talks to it.</summary>
        private static void Talk(string npc)
        {
            // Two frames of left input turn the hero to face left; the axis is then cleared so the
            // hero does not walk away.
            Input.SetAxis("Horizontal", -1f);
            Frames(2);
            Input.SetAxis("Horizontal", 0f);
            // One unit right of the NPC while facing left puts the NPC in front of the punch.
            Hero.transform.position = Program.Find(npc).transform.position + Vector3.right;
            Frames(1);
            // J held for one frame is the punch.
            Input.SetButton("J", true);
            Frames(1);
            Input.SetButton("J", false);
            RunUntil(() => ComicUp, 1f, "a comic from " + npc);
        }

        /// <summary>The screen point of an object, moved by that many pixels.</summary>
        private static Vector2 At(string name, float dx = 0f, float dy = 0f)
            => (Vector2)Camera.main.WorldToScreenPoint(Program.Find(name).transform.position) + new Vector2(dx, dy);

        private static void Drag(Vector2 from, Vector2 to, int frames = 10)
        {
            // Press, then one Move per frame along a straight line, then Release. With frames 0
            // the loop is skipped and the result is a tap at from. With frames 10, step i reaches
            // from + (to - from) * i / 10.
            var data = ExecuteEvents.Press(Program.Find("TouchPanel"), from);
            Frames(1);
            for (int i = 1; i <= frames; i++)
            {
                ExecuteEvents.Move(data, Vector2.Lerp(from, to, i / (float)frames));
                Frames(1);
            }
            ExecuteEvents.Release(data);
            Frames(1);
        }

        [Fact]
        public void ATriggeredComicShowsBarsAndSubtitlesOverThePausedGameThenTakesTheHeroOn()
        {
            Begin();
            var transitions = BeltenixGame.Instance.Transitions;
            ((RectTransform)transitions.transform).sizeDelta = new Vector2(1920f, 1200f);
            Hero.transform.position = Program.Find("ComicTrigger").transform.position;
            // All comics are searched because the trigger's own comic can sit under the Story one.
            RunUntil(() => Object.FindObjectsOfType<Comic>().Any(c => c.CurrentSceneName == Comics.Story), 1f, "the comic");
            Assert.Equal(Comics.Story, Top);
            Assert.True(Paused);
            var subtitle = Find<Text>("SubtitleText");
            // Seconds into the comic with voices on, the subtitle is still empty.
            Seconds(0.7f);
            Assert.Equal("", subtitle.text); // English with voices on: no subtitle
            // With voices off, the same line shows as text once more time has passed.
            SaveSystem.Instance.GameSettings.PlayVoices = false;
            Seconds(0.8f);
            Assert.Equal("Then the sky split open.", subtitle.text);
            Assert.Equal(-60f, transitions.BarTop.offsetMin.y, 1); // (1200 - 1920 * 9 / 16) / 2
            Assert.Equal(60f, transitions.BarBottom.offsetMax.y, 1);
            // The trigger's own comic lies under this one: one press asks once, for the comic on top.
            Click("SkipButton");
            Assert.Equal("ConfirmationPopup", Top);
            Click("YesButton"); // labelled Cancel
            Assert.Equal(Comics.Story, Top);

            // After the cancel the comic plays to its own end within 3 s and unpauses the game.
            RunUntil(() => Top == null, 3f, "the comic's end");
            Assert.False(Paused);
            // The comic hands the hero on through a door into the Alley.
            RunUntil(() => Hero.TransitionState == Hero.TransitionType.None, 5f, "the hero out of the next room's door");
            Assert.Equal("Alley", Gameplay.Instance.Navigator.CurrentRoom.name);
            AssertHeroWalksLeft(Hero, "the hero plays on");
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void SkipAsksFirstThenFadesToTheEndAndTheNpcsComicLeavesThroughItsDoor()
        {
            Begin();
            // Talking to ComicNpc opens the Story comic and pauses the game.
            Talk("ComicNpc");
            Assert.True(Paused);
            Click("SkipButton");
            Assert.Equal("ConfirmationPopup", Top);
            Click("YesButton"); // labelled Cancel
            Assert.Equal(Comics.Story, Top);
            // Escape from the comic asks the same skip question as the skip button.
            Back();
            Assert.Equal("ConfirmationPopup", Top);
            Click("NoButton"); // labelled Skip
            Seconds(0.4f); // a skip fades out in 0.3 s; the comic's own end is 2 s in
            Assert.False(ComicUp);
            // Records every UI stack top seen on the way, using "-" when the stack is empty, to
            // learn whether a loading screen appeared.
            var seen = new System.Collections.Generic.HashSet<string>();
            RunUntil(() =>
            {
                seen.Add(Top ?? "-");
                return Gameplay.Instance.Navigator.CurrentRoom?.name == "Alley" && Hero.TransitionState == Hero.TransitionType.None;
            }, 5f, "the Alley");
            Assert.Contains("LoadingScreen", seen); // the comic did not preload the room
            Assert.False(Paused);
            // The NPC's comic counts as read even though it was skipped.
            Assert.Equal(1, Hero.HeroProfile.Inventory[Items.Id(Comics.FirstComicItem)]);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void ComicPiecesFollowDragsWavesFollowSlidersAShotBurstsAndMatchedWavesEndIt()
        {
            Begin();
            // The comic is owned, so its Read button is enabled in the pause menu's comic select
            // screen.
            Own(Comics.Transmitter);
            Click("PauseButton");
            Click("ComicSelectButton");
            Click("Read" + Comics.Transmitter);
            RunUntil(() => ComicUp, 1f, "the comic");

            // The drag goes from 60 pixels right of the dial to 60 pixels above it, a quarter turn
            // anticlockwise, so z ends at 90.
            Drag(At("Dial", 60f, 0f), At("Dial", 0f, 60f));
            Assert.Equal(90f, Find<Transform>("Dial").eulerAngles.z, 0);
            var crate = Find<Transform>("Crate");
            // A 100-pixel drag to the right is expected to leave the crate at local x -400.
            Drag(At("Crate"), At("Crate", 100f, 0f));
            Assert.Equal(-400f, crate.localPosition.x, 0);
            // One frame of right input moves the crate 0.1 world units, which is 0.1 / parent
            // scale in local units.
            Input.SetAxis("Horizontal", 1f);
            Frames(1);
            Input.SetAxis("Horizontal", 0f);
            Assert.Equal(-400f + 0.1f / crate.parent.localScale.x, crate.localPosition.x, 0);

            // Each slider travels 500 pixels, so a 250-pixel drag sets it half way.
            Drag(At("PositionSlider"), At("PositionSlider", 0f, 250f));
            Drag(At("ScaleSlider"), At("ScaleSlider", 0f, 250f));
            Assert.Equal(25f, Find<Transform>("PositionWave").localPosition.y, 1); // half way: -100..150
            Assert.Equal(1.25f, Find<Transform>("ScaleWave").localScale.y, 2); // half way: 0.5..2
            ParticleSystem impact = null;
            // The predicate assigns impact itself, so the burst is kept as soon as it is found.
            RunUntil(() => (impact = Object.FindObjectsOfType<ParticleSystem>().FirstOrDefault(p => p.name == "Impact(Clone)")) != null, 1f, "the shot's burst");
            Assert.InRange(impact.transform.localPosition.x, -340f, -320f); // at the target's near edge
            Assert.Equal("UI", impact.GetComponent<Renderer>().sortingLayerName);
            // Unity's overloaded == null becomes true once the burst has destroyed itself.
            RunUntil(() => impact == null, 1f, "the burst gone");

            var success = Find<Transform>("PositionWave").parent.Find("SuccessText").gameObject;
            // 200/500 = 0.4 of the -100..150 range: -100 + 0.4 * 250 = 0, the matching height.
            Drag(At("PositionSlider"), At("PositionSlider", 0f, -50f)); // 200 of 500: y 0
            Assert.False(success.activeSelf);
            // 167/500 ≈ 0.334 of 0.5..2: 0.5 + 0.334 * 1.5 ≈ 1.0. Both waves now match, and the
            // comic closes back to the screen it was opened from.
            Drag(At("ScaleSlider"), At("ScaleSlider", 0f, -83f)); // 167 of 500: scale 1
            RunUntil(() => Top == "ComicSelect", 1f, "the transmitter's success ending it");
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void MiniGamesReactToTouchesAndKeysAndEndWithTheirResult()
        {
            Begin();
            // The first talk with ComicFan gives Pusher and the second gives Smack.
            Talk("ComicFan");
            Assert.Equal(Comics.Pusher, Top);
            var tonic = Find<Transform>("Tonic");
            // Tonic's world position is passed as the screen point; the drag pushes it 300 pixels
            // rightward over 30 frames.
            Drag(tonic.position + Vector3.left * 100f, tonic.position + Vector3.right * 200f, 30);
            RunUntil(() => Top == null, 2f, "the tonic pushed into the goal");

            Talk("ComicFan");
            Assert.Equal(Comics.Smack, Top);
            var arm = Find<Transform>("Arm");
            // Holding Space charges the arm: after 0.5 s it has turned 15 degrees.
            Input.SetKey(KeyCode.Space, true);
            Seconds(0.5f);
            Assert.Equal(15f, arm.eulerAngles.z, 0);
            // Letting go at that point fails and the arm goes back to 0 to charge again.
            Input.SetKey(KeyCode.Space, false);
            Frames(2);
            Assert.True(AkSoundEngine.WasPosted("Comic04_Rad_11_Fail"));
            Assert.Equal(0f, arm.eulerAngles.z, 0); // charging again
            // A 1.6 s charge succeeds.
            Input.SetKey(KeyCode.Space, true);
            Seconds(1.6f);
            Input.SetKey(KeyCode.Space, false);
            Frames(2);
            Assert.True(AkSoundEngine.WasPosted("Comic04_Rad_11_Success"));
            var gauge = Find<Slider>("PowerGauge");
            Frames(10);
            // Ten frames after the success the gauge has drained to just under half.
            Assert.InRange(gauge.value, 0.45f, 0.5f); // draining
            // Zero-frame drags are taps at the screen centre; up to 12 are sent, stopping as soon
            // as the comic closes.
            for (int i = 0; i < 12 && Top != null; i++)
                Drag(new Vector2(960f, 540f), new Vector2(960f, 540f), 0);
            RunUntil(() => Top == null, 1f, "the gauge full");
            // The item at offset 2 from FirstComicItem is owned after the gauge fills.
            Assert.Equal(1, Hero.HeroProfile.Inventory[Items.Id(Comics.FirstComicItem + 2)]);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void ComicSelectShowsALockedComicLockedAndPlaysAnOwnedOneFromThePauseMenu()
        {
            Begin();
            Own(Comics.Story);
            Click("PauseButton");
            Click("ComicSelectButton");
            Assert.Equal("ComicSelect", Top);
            Own(Comics.Pusher); // read once, as the screen opened
            // The locked panel shows a question mark instead of a screenshot, the UI.Unknown name
            // and a disabled Read button.
            var locked = Find<ComicSelectPanel>("Comic" + Comics.Pusher);
            Assert.True(locked.QuestionMark.gameObject.activeSelf);
            Assert.False(locked.Screenshot.gameObject.activeSelf);
            Assert.Equal("UI.Unknown", locked.NameLabel.Key);
            Assert.False(locked.ReadButton.interactable);
            var owned = Find<ComicSelectPanel>("Comic" + Comics.Story);
            Assert.True(owned.Screenshot.gameObject.activeSelf);
            Assert.Equal("Comic_" + Comics.Story, owned.NameLabel.Key);

            Click("Read" + Comics.Story);
            Assert.Equal(Comics.Story, Top);
            // Ending a comic started from comic select returns to that screen. The pause menu
            // sound is posted again and the game stays paused.
            RunUntil(() => Top == "ComicSelect", 4f, "the comic's end");
            Assert.True(AkSoundEngine.WasPosted("Pause_Menu_Open"));
            Assert.True(Paused);
            // Escape from comic select goes back one level, to the pause menu.
            Back();
            Assert.Equal("PauseMenu", Top);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void APngLoaderBuildsItsSpriteFromTheVariantsBytesOnEnableAndFreesItOnDisable()
        {
            Begin();
            Own(Comics.Story);
            Click("PauseButton");
            Click("ComicSelectButton");
            var image = Find<ComicSelectPanel>("Comic" + Comics.Story).Screenshot;
            var sprite = image.sprite;
            // The HD variant is active, so the screenshot is read from the HD resource folder.
            Assert.Same(PngLoader.HDVariant, PngLoader.ActiveVariant); // a 1080-pixel screen
            // The texture's loaded image is exactly the TextAsset's bytes: the sprite is built
            // from the raw PNG data.
            Assert.Equal(Resources.Load<TextAsset>("HD/Comics/" + Comics.Story + ".png").bytes, sprite.texture.LoadedImage);
            Assert.Equal(new Rect(0f, 0f, 800f, 450f), sprite.rect); // stored at SD size, shown at HD: twice
            Assert.Equal(200f, sprite.pixelsPerUnit);
            Assert.Null(Find<ComicSelectPanel>("Comic" + Comics.Pusher).Screenshot.sprite); // locked: never shown

            var texture = sprite.texture;
            // Closing the screen disables the panel's loader; one more frame lets the deferred
            // Destroy calls run.
            Back();
            Frames(1);
            Assert.Null(image.sprite);
            // Unity's == null shows both the loader's sprite and the texture it built have been
            // destroyed.
            Assert.True(sprite == null && texture == null, "sprite and texture destroyed");
        }

        [Fact]
        public void APngLoaderOfResourceTexturesCutsTheExtensionScalesAndClampsTheRectAndKeepsTheTexture()
        {
            // At the SD variant, the path "Portraits/Face.v2.png" resolves to
            // "SD/Portraits/Face.v2": the variant folder goes in front and only the last ".png" is
            // cut.
            PngLoader.ActiveVariant = PngLoader.SDVariant;
            var texture = new Texture2D(50, 40);
            Resources.Register("SD/Portraits/Face.v2", texture);
            var go = new GameObject("Portrait");
            // The object stays inactive while the loader is configured, so the loading on enable
            // sees the final settings.
            go.SetActive(false);
            var loader = go.AddComponent<PngLoader>();
            loader.AssetMode = PngLoader.Mode.Texture;
            loader.TexturePath = "Portraits/Face.v2.png";
            loader.SpriteRect = new Rect(10f, 10f, 90f, 72f);
            loader.SpritePixelsPerUnit = 100f;
            loader.SpriteBorder = new Vector4(4f, 4f, 4f, 4f);
            loader.TextureScaleFactor = 2f; // stored for HD, shown at SD: half

            // Scale factor 2 shown at SD halves everything. Rect (10,10,90,72) becomes
            // (5,5,45,36), pixels per unit 100 becomes 50, border 4 becomes 2. Width 45 fits the
            // 50 - 5 left.
            go.SetActive(true);
            var sprite = go.GetComponent<Image>().sprite;
            Assert.Same(texture, sprite.texture);
            Assert.Equal(new Rect(5f, 5f, 45f, 35f), sprite.rect); // 36 high clamped to the 35 left above y 5
            Assert.Equal(50f, sprite.pixelsPerUnit);
            Assert.Equal(new Vector4(2f, 2f, 2f, 2f), sprite.border);
            go.SetActive(false);
            Frames(1);
            // A texture taken from resources is shared, so only the sprite the loader made is
            // destroyed.
            Assert.True(sprite == null && texture != null, "the sprite destroyed, the shared texture kept");
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void ASlidableTracksOneTouchClampsWhileActiveAndSlidesBackWhileUntouched()
        {
            // A main camera at z -10 lets the touch controller turn screen touches into world
            // points.
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(0f, 0f, -10f);
            var touches = new GameObject("Touches").AddComponent<TouchController>();
            var box = new GameObject("Slider").AddComponent<BoxCollider2D>();
            var slidable = box.gameObject.AddComponent<ComicSlidable>();
            slidable.Direction = Vector2.right;
            slidable.DistanceMax = 2f;
            // One frame so the new components start before Show.
            Frames(1);
            slidable.Show();
            float inches = Screen.height / 10f / TouchPanel.DPI; // one unit: 108 pixels
            // Touch positions are given in inches, so the screen centre in pixels is divided by
            // the DPI.
            Vector2 centre = new Vector2(Screen.width, Screen.height) / 2f / TouchPanel.DPI;

            // Both touches begin on the slider; only the first one is tracked, so the second one's
            // move leaves the offset at 0.
            touches.TouchBegan(1, centre);
            touches.TouchBegan(2, centre);
            touches.TouchMoved(2, centre + Vector2.right * inches * 0.5f); // not the tracked touch
            Assert.Equal(0f, slidable.DistanceOffset);
            touches.TouchMoved(1, centre + Vector2.right * inches);
            Assert.Equal(1f, slidable.DistanceOffset, 3);
            Assert.Equal(1f, box.transform.position.x, 3);
            // Four units of drag are clamped to DistanceMax, 2.
            touches.TouchMoved(1, centre + Vector2.right * inches * 4f);
            Assert.Equal(2f, slidable.DistanceOffset, 3); // DistanceMax
            touches.TouchEnded(1, centre);

            // Once untouched, the offset falls by DecaySpeed each frame: 2 - 0.5 = 1.5.
            slidable.DecaySpeed = 0.5f;
            Frames(1);
            Assert.Equal(1.5f, slidable.DistanceOffset, 3); // per frame
            slidable.IsActive = false;
            // Four frames while inactive: 1.5 - 4 * 0.5 = -0.5.
            Frames(4);
            Assert.Equal(-0.5f, slidable.DistanceOffset, 3); // not clamped, and the piece stays
            Assert.Equal(1.5f, box.transform.position.x, 3);
        }

        /// <summary>TouchController.cs:35-38: an older controller destroyed leaves the newer one in charge.</summary>
        [Fact]
        public void AnOlderTouchControllerDestroyedLeavesTheNewerOneInCharge()
        {
            var older = new GameObject("Older").AddComponent<TouchController>();
            var newer = new GameObject("Newer").AddComponent<TouchController>();
            // Destroy takes effect at the end of the frame, so a frame runs before the check.
            Object.Destroy(older.gameObject);
            Frames(1);
            Assert.Same(newer, TouchController.Instance);
        }

        [Fact]
        public void AComicProjectileFliesAlongItsRightCappedAtItsMaxVelocityThenTimesOut()
        {
            var shot = new GameObject("Shot");
            // A 90-degree turn points the projectile's right along world +y.
            shot.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
            // Inactive while configured, so enabling it reads the set speed and timeout.
            shot.SetActive(false);
            var projectile = shot.AddComponent<ComicProjectile>();
            projectile.InitialVelocity = 1500f;
            projectile.Timeout = 0.5f;
            shot.SetActive(true);
            var body = shot.GetComponent<Rigidbody2D>();
            // The launch speed is applied along its right (+y here), and the rotation is then
            // reset to identity.
            Assert.Equal(1500f, body.velocity.y, 1);
            Assert.Equal(Quaternion.identity, shot.transform.rotation);
            Frames(3);
            // Within three frames the speed is capped at 1000, still straight up.
            Assert.Equal(1000f, body.velocity.y, 1);
            Assert.Equal(0f, body.velocity.x, 1);
            Seconds(0.5f);
            // Unity's == null after 0.5 s shows the object was destroyed when its timeout ran out.
            Assert.True(shot == null, "gone after its timeout");
        }
    }
}
