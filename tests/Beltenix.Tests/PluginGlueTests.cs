using System.Linq;
using System.Threading;
using BELTENIX;
using BELTENIX.Saves;
using BELTENIX.UI;
using GAF.Assets;
using GAF.Core;
using GAF.Objects;
using GAFInternal.Data;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Variables;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Beltenix.Tests
{
    /// <summary>The game's glue to GAF, FreeWheel, Upsight, Game Center, tk2d, and the wipe mesh.</summary>
    public class PluginGlueTests : GameTest
    {
        /// <summary>
        /// The scene name on top of the UI stack; null once no overlay is open, which the tests
        /// read as being in play.
        /// </summary>
        private static string Top => BeltenixGame.Instance.UIStack.Peek();

        /// <summary>
        /// Presses the named button, then gives the UI two frames to react before the next check.
        /// </summary>
        private static void Click(string name)
        {
            Host.Program.Find(name).GetComponent<Button>().Press();
            Frames(2);
        }

        /// <summary>Global up (as after the splash), the main menu's buttons raised.</summary>
        private static void ToMainMenu()
        {
            // Registers every scene first, so that loading Global can bring up the main menu.
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow("Global");
            // The menu counts as ready only once its buttons anchor is interactable, not merely
            // when MainMenu is on top of the stack.
            RunUntil(() => BeltenixGame.Instance != null && Top == "MainMenu" && MenuButtonsUp(), 3f, "main menu");
        }

        private static bool MenuButtonsUp() => Object.FindObjectOfType<MainMenu>()?.ButtonsAnchor.interactable == true;

        /// <summary>
        /// Waits both for the scene to reach the top of the stack and for an overlay of that name
        /// to exist, so the next click can find its buttons.
        /// </summary>
        private static void Open(string button, string scene)
        {
            Click(button);
            RunUntil(() => Top == scene && Object.FindObjectsOfType<UIOverlay>().Any(o => o.name == scene), 1f, scene);
        }

        private static AnimationClip Clip(string name, float length, bool loop = false) => new AnimationClip { name = name, length = length, isLooping = loop };

        private static bool Playing(Animator animator, string state) => animator.GetCurrentAnimatorStateInfo(0).IsName(state);

        [Fact]
        public void Gaf_TheForwarderRelaysTheClipsFrameEventsToTheBakedAnimator_GafBeamAnticipatesLoopsAndFades()
        {
            // A baked timeline of three frames at 30 fps, one quad moving 100 px right each frame; its clip calls each frame.
            var asset = ScriptableObject.CreateInstance<GAFAnimationAsset>();
            var fly = Clip("Fly", 0.1f, true);
            var timeline = new GAFTimelineData { animatorController = new RuntimeAnimatorController { animationClips = new[] { fly } } };
            timeline.objects.Add(new GAFObjectData { id = 7, offset = new Vector2(0.5f, 0f), initialVertices = new[] { Vector3.zero, Vector3.right, Vector3.one, Vector3.up } });
            for (int f = 1; f <= 3; f++)
            {
                // The event for frame f fires at (f − 1)/30 s, so frames 1, 2 and 3 fall at 0,
                // 0.033 and 0.067 s of the 0.1 s loop.
                fly.AddEvent(new AnimationEvent { functionName = "updateToFrameAnimator", intParameter = f, time = (f - 1) / 30f });
                timeline.frames.Add(new GAFFrameData { states = new[] { new GAFObjectStateData { id = 7, a = 1f, d = 1f, localPosition = new Vector2(100f * f, 50f) } } });
            }
            asset.timelines.Add(timeline);
            GAFBakedAnimator plane;
            GAFForwarder forwarder;
            using (Engine.BuildScope())
            {
                plane = new GameObject("Plane").AddComponent<GAFBakedAnimator>();
                plane.asset = asset;
                var driver = new GameObject("Driver", typeof(Animator));
                driver.transform.SetParent(plane.transform);
                forwarder = driver.AddComponent<GAFForwarder>();
                forwarder.Target = plane;
            }
            // Starts the forwarder on timeline 0, which shows frame 1 at once, before any frame
            // runs.
            forwarder.initialize(asset, 0);
            var shown = plane.GetComponent<GAFBakedObjectsManager>();
            Assert.Equal(1, plane.currentFrameNumber);
            // At 60 frames a second, three frames pass the 0.033 s event, so frame 2 is shown.
            Frames(3); // 0.05 s
            Assert.Equal(2, plane.currentFrameNumber);
            // Baked: 200 px at 100 px a unit plus the offset; y down.
            Assert.Equal(new[] { new Vector3(2.5f, -0.5f), new Vector3(3.5f, -0.5f), new Vector3(3.5f, 0.5f, 1f), new Vector3(2.5f, 0.5f) }, shown.currentStates[0].vertices);
            // Two more frames reach 0.083 s, past the 0.067 s event for frame 3.
            Frames(2);
            Assert.Equal(3, plane.currentFrameNumber);
            // At 0.117 s the 0.1 s clip has wrapped and its event at time 0 fires again, bringing
            // frame 1 back.
            Frames(2); // the clip loops
            Assert.Equal(1, plane.currentFrameNumber);

            // GafBeam: the anticipation, a loop filling the parent beam's Duration, then the fade-out, which stays.
            GafBeam beam;
            // The beam is built under a parent DamageBeam because GafBeam reads its Duration from
            // there.
            using (Engine.BuildScope())
            {
                var damageBeam = new GameObject("Beam").AddComponent<DamageBeam>();
                damageBeam.Duration = 2f;
                beam = new GameObject("GafBeam").AddComponent<GafBeam>();
                beam.transform.SetParent(damageBeam.transform);
                beam.Anticipation = Clip("Anticipation", 0.5f);
                beam.Loop = Clip("Loop", 0.25f, true);
                beam.Fadeout = Clip("Fadeout", 0.5f);
                beam.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { beam.Anticipation, beam.Loop, beam.Fadeout } };
                damageBeam.enabled = false; // not fired: only its Duration is read
            }
            // With a 2 s Duration, a 0.5 s anticipation and a 0.5 s fade, the loop should run from
            // 0.5 s to 1.5 s.
            var animator = beam.GetComponent<Animator>();
            Seconds(0.25f);
            Assert.True(Playing(animator, "Anticipation"));
            Assert.True(AkSoundEngine.WasPosted("Laser_Canon_Shoot_Start", beam.gameObject));
            // At 0.75 s the anticipation is over and the loop has begun.
            Seconds(0.5f);
            Assert.True(Playing(animator, "Loop"));
            // At 1.4 s the loop still runs and no stop has been posted.
            Seconds(0.65f);
            Assert.True(Playing(animator, "Loop"));
            Assert.False(AkSoundEngine.WasPosted("Laser_Canon_Shoot_Stop"));
            // At 1.6 s, just past 1.5 s, the fade has started together with the stop sound.
            Seconds(0.2f);
            Assert.True(Playing(animator, "Fadeout"));
            Assert.True(AkSoundEngine.WasPosted("Laser_Canon_Shoot_Stop", beam.gameObject));
            // At 2.6 s the non-looping fade has ended and stays as the current state.
            Seconds(1f);
            Assert.True(Playing(animator, "Fadeout"));
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Ads_TheShopsAdTreeGoesOnTheCallbacksEvents_WithoutAnAdAPopupSaysSo()
        {
            var hero = StartGame();
            // Each callback event gets its own counter, so every step can check exactly one
            // increment.
            int loaded = 0, failed = 0, ended = 0, errors = 0;
            FreeWheelAdCallback.AdSlotLoaded += () => loaded++;
            FreeWheelAdCallback.AdRequestFailed += () => failed++;
            FreeWheelAdCallback.AdShowEnded += () => ended++;
            FreeWheelAdCallback.AdError += () => errors++;
            Assert.Equal("Init(Global,onFreeWheelMessage)", FreeWheel.Calls[0]);
            // Waits until the hero has finished entering and no overlay is open, so the punch
            // below isn't taken by a menu.
            RunUntil(() => hero.TransitionState == Hero.TransitionType.None && Top == null, 5f, "hero in");
            hero.transform.position = GameObject.Find("Shopkeeper").transform.position + Vector3.right;
            Frames(1);
            // Standing one unit right of the shopkeeper, the J press opens the shop.
            Input.SetButton("J", true);
            Frames(1);
            Input.SetButton("J", false);
            RunUntil(() => Top == "Shop", 2f, "shop");
            Frames(2);

            // No ad to be had: the request fails, a popup says so, the shop goes on.
            Click("WatchAd");
            Assert.Equal(1, failed);
            RunUntil(() => GameObject.Find("YesButton") != null, 1f, "no-ad popup");
            Click("YesButton");
            Assert.Equal("Shop", Top);

            // An ad loads while requested: it is shown (sound muted) and, watched over a second, counted.
            Host.Program.Find("WatchAd").GetComponent<Button>().Press();
            Frames(1);
            FreeWheel.SetAdReady(true);
            Frames(3);
            Assert.Equal(1, loaded);
            Assert.Equal("ShowAds", FreeWheel.Calls.Last());
            Assert.True(AkSoundEngine.WasPosted("Mute_Music"));
            // Sleeps on the real clock so the watch is longer than one second and gets counted.
            Thread.Sleep(1050); // the view is timed by the clock
            FreeWheel.Send("SHOW_ENDED");
            Frames(2);
            Assert.Equal(1, ended);
            Assert.Equal(1, hero.HeroProfile.Statistics[Statistic.TimesWatchedVideos]);
            Assert.True(AkSoundEngine.WasPosted("Unmute_Music"));
            // A watched ad raises no popup.
            Assert.Null(GameObject.Find("YesButton"));

            // An error while showing: nothing counted, the popup again.
            FreeWheel.SetAdReady(true);
            Click("WatchAd");
            FreeWheel.Send("ERROR");
            Assert.Equal(1, errors);
            RunUntil(() => GameObject.Find("YesButton") != null, 1f, "popup after the error");
            Assert.Equal(1, hero.HeroProfile.Statistics[Statistic.TimesWatchedVideos]);
            // The error path must not leave pause blocked on the next resume.
            Assert.False(Gameplay.Instance.BlockPauseOnResume);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Analytics_LaunchResumePlayAndMoreGamesPlacementsReachUpsight()
        {
            ToMainMenu();
            Assert.True(Upsight.Initialized);
            Assert.Equal(new[] { "game_launch" }, Upsight.ContentRequests);
            // A pause followed by a resume counts as a second app open and adds the game_resume
            // placement.
            Engine.SendApplicationPause(true);
            Engine.SendApplicationPause(false);
            Assert.Equal(2, Upsight.AppOpenRequests);
            // Opening the save select sends game_play, and the extras' more-games button sends
            // game_moregames, in that order after launch and resume.
            Open("PlayButton", "SaveSelect");
            Click("BackButton");
            RunUntil(MenuButtonsUp, 1f, "menu buttons raised");
            Open("ExtrasButton", "MainMenuExtras");
            Click("MoreGamesButton");
            Assert.Equal(new[] { "game_launch", "game_resume", "game_play", "game_moregames" }, Upsight.ContentRequests);
        }

        [Fact]
        public void GameCenter_TheExtrasAndThePauseMenusOptionsAskToSignInAndShowNothingWhenRefused()
        {
            // The request counter is read first because it may already carry requests from earlier
            // tests.
            int asked = Social.localUser.AuthenticateRequests;
            ToMainMenu();
            Open("ExtrasButton", "MainMenuExtras");
            Click("GameCenterButton");
            Assert.Equal(asked + 1, Social.localUser.AuthenticateRequests);
            Click("BackButton");
            RunUntil(MenuButtonsUp, 1f, "menu buttons raised");
            Open("PlayButton", "SaveSelect");
            Click("SaveSlot0");
            // Loading into play can take long, hence the 20 s wait until the HUD's pause button is
            // enabled.
            RunUntil(() => Gameplay.Instance != null && Gameplay.Instance.Hud.PauseButton.enabled && Top == null, 20f, "in the game");
            Open("PauseButton", "PauseMenu");
            Click("OptionsTab");
            Click("GameCenterButton");
            // Both buttons asked to sign in. Since the request was refused, the achievements UI
            // was never shown.
            Assert.Equal(asked + 2, Social.localUser.AuthenticateRequests);
            Assert.Equal(0, Social.AchievementsUIShown);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void Tk2d_TheRewardSymbolShowsOverTheGiverWhileARewardIsDue_TheAdapterPushesItsColourAndScale()
        {
            var hero = StartGame();
            var giver = GameObject.Find("RewardGiver").GetComponent<RewardGiver>();
            var symbol = giver.GetComponentInChildren<tk2dSprite>();
            Assert.True(symbol.gameObject.activeSelf);
            // The symbol sits 2.5 above the giver and bobs down by up to 0.1, hence the range
            // rather than an exact value.
            Assert.InRange(symbol.transform.position.y - giver.transform.position.y, 2.35f, 2.5f); // it bobs down 0.1
            Assert.Equal(giver.transform.position.x, symbol.transform.position.x);

            // An animation drives the adapter; it hands the values on to the sprite.
            var adapter = symbol.gameObject.AddComponent<tk2dAnimationAdapter>();
            adapter.Color = new Color(1f, 0.5f, 0f, 0.8f);
            adapter.Scale = new Vector3(1.5f, 1.5f, 1f);
            // One frame is enough for the adapter to copy its colour and scale onto the sprite.
            Frames(1);
            Assert.Equal(adapter.Color, symbol.color);
            Assert.Equal(adapter.Scale, symbol.scale);

            // The reward taken: none is due any more, the symbol goes.
            hero.HeroProfile.Inventory[Host.Items.Id(Host.Items.Reward01)] = 1;
            Frames(1);
            Assert.False(symbol.gameObject.activeSelf);
            Assert.Empty(LoggedErrors());
        }

        [Fact]
        public void WipeMesh_TheWipeTasksPutItOnTheCamera_VerticesWithinTheRadiusAreRemappedAroundTheCentre()
        {
            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            camera.transform.position = new Vector3(3f, 2f, -10f);
            var wipe = Clip("Wipe", 0.5f);
            WipeMesh prefab;
            // Built as a prefab so that CreateWipeMesh can instantiate it; the mesh has points at
            // 1, 2, 5 and −1.5 on the x axis.
            using (Engine.PrefabScope())
            {
                prefab = new GameObject("Wipe", typeof(Animator)).AddComponent<WipeMesh>();
                prefab.WipeRadius = 2f;
                prefab.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(1f, 0f), new Vector3(2f, 0f), new Vector3(5f, 0f), new Vector3(-1.5f, 0f) } };
                prefab.GetComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { wipe } };
            }
            var tree = new GameObject("Comic").AddComponent<BehaviourTree>();
            tree.runForever = false;
            // The sequencer first creates the wipe and stores it under "Wipe" on the blackboard,
            // then reads it back from there to set its centre.
            tree.primeNode = new BTSequencer(
                new BTAction(new CreateWipeMesh { WipeMeshPrefab = prefab, WipeAnimation = wipe, SaveWipeMeshAs = new BBGameObject { blackboardOnly = true, dataName = "Wipe" } }),
                new BTAction(new SetWipeMeshCenter { WipeMesh = new BBGameObject { dataName = "Wipe" }, NewCenter = new Vector3(1f, 0f) }));
            var blackboard = tree.gameObject.AddComponent<Blackboard>();
            tree.StartGraph(tree, blackboard);
            Frames(2);
            var instance = blackboard.GetDataValue<GameObject>("Wipe").GetComponent<WipeMesh>();
            var mesh = instance.GetComponent<MeshFilter>().mesh;
            // The instance is parented to the main camera and placed at the camera's position.
            Assert.Same(camera.transform, instance.transform.parent);
            Assert.Equal(camera.transform.position, instance.transform.position);
            // Started at the initial scale 2 around the centre (0, 0): within the radius twice as far out, beyond it as before.
            Assert.Equal(new[] { new Vector3(2f, 0f), new Vector3(4f, 0f), new Vector3(5f, 0f), new Vector3(-3f, 0f) }, mesh.vertices);
            // The create action holds the tree running until the 0.5 s wipe clip ends.
            Assert.True(tree.isRunning, "waits for the wipe animation");
            RunUntil(() => !tree.isRunning, 1f, "wipe tree done");
            Assert.Equal(Status.Success, tree.rootStatus);
            Assert.Equal(new Vector3(1f, 0f), instance.WipeCenter);
            Assert.Equal(new Vector3(2f, 0f), mesh.vertices[0]); // the centre alone changes nothing

            // The animation moves scale and offset: remapped around the new centre; (-1.5, 0) is now outside and stays.
            instance.WipeScale = 0.5f;
            instance.WipeOffset = new Vector3(1f, 0f);
            Frames(1);
            // Around (1, 0) at scale 0.5, (1, 0) stays and (2, 0), one away, maps to 1.5. (−1.5,
            // 0) is 2.5 away, outside the radius, so it keeps its earlier −3, and (5, 0) stays 5.
            Assert.Equal(new[] { new Vector3(1f, 0f), new Vector3(1.5f, 0f), new Vector3(5f, 0f), new Vector3(-3f, 0f) }, mesh.vertices);
        }
    }
}
