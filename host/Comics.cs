// What drives the comics (touches are screen pixels on the 1920x1080 screen, centre 960 540: `tap TouchPanel x y`,
// `drag TouchPanel x1 y1 x2 y2 [frames]`; `key Escape` is back):
//   Plaza        ComicTrigger at the east end (x 7.5 y 3, walk up into it): its comic plays comic 00, which leaves
//                through the Alley's door; ComicNpc at the west end (x -8 y 2.5, punch it facing left): comic 00, then through
//                its door into the Alley (and comic 00 is owned from then on); ComicFan (x -8 y -2.5): comics 05, 06
//                and 11 in turn, one a talk (each owned from then on)
//   any comic    click SkipButton (or key Escape): ConfirmationPopup NoButton skips to the end, YesButton goes on; key K closes
//   00_PlazaDestruction      a wipe opens on the camera, bars, two subtitles (shown unless English with voices on), fades
//                            to its end after 2 s
//   05_HeroTonicDiscovered   a touch repels the Tonic (screen 1000 540): push it right into the goal (x > 1200) to end
//   06_BrainVacuumObtained   hold any key 1.5 s (`key Space 100`) to charge the smack (shorter fails and starts it
//                            again), then tap quickly about ten times to fill the PowerGauge
//   11_DarrellShannonBoxMan  drag Dial (460 740) to turn it, Crate (460 340) to move it (or `axis`), PositionSlider
//                            (1260 240) and ScaleSlider (1460 240) up: the waves follow; PositionSlider up 200 with
//                            ScaleSlider up 167 match the waves and end it; a Shot flies into the Target as it opens
//   ComicSelect  (pause menu ComicSelectButton) Read<comic key> (owned comics only), ComicSelectBackButton
//   `dotnet run --project host <comic key>` opens a comic scene directly: its Bootstrapper starts the game and pushes it
//                (the editor's way: nothing paused)
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using BELTENIX;
using BELTENIX.UI;
using BELTENIX.UI.Comics;
using BELTENIX.UI.Hud;
using BELTENIX.World;
using NodeCanvas;
using NodeCanvas.Actions;
using NodeCanvas.BehaviourTrees;
using NodeCanvas.Conditions;
using NodeCanvas.StateMachines;
using NodeCanvas.Variables;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Host.HudScene;

namespace Host
{
    /// <summary>
    /// The comic overlay scenes, each named by its comic's key, with the mini-games their graphs hold (composed from the
    /// game's tasks) and comic 00's wipe; the comic select screen; the comic trigger and the NPC that push comic 00 in the
    /// Plaza; the comic pages as PNG bytes of both resolution variants.
    /// </summary>
    public static class Comics
    {
        /// <summary>The comic trigger's own comic (its default key).</summary>
        public const string TriggerComic = "01_SaveEnid_comic";

        public const string Story = "00_PlazaDestruction", Pusher = "05_HeroTonicDiscovered", Smack = "06_BrainVacuumObtained", Transmitter = "11_DarrellShannonBoxMan";

        /// <summary>The comics built here, in the order of their items (0x22 on) in the database.</summary>
        public static readonly string[] Keys = { Story, Pusher, Smack, Transmitter };

        public const int FirstComicItem = 0x22;

        private static WorldNpc comicNpc, comicFan;

        private static WipeMesh wipe;

        public static void Register()
        {
            // The collision matrix: comic pieces (layer UI) meet only each other, never what the room holds behind them.
            int ui = LayerMask.NameToLayer("UI");
            for (int layer = 0; layer < 32; layer++)
                Physics2D.IgnoreLayerCollision(ui, layer, layer != ui);
            foreach (var key in Keys)
            {
                Resources.Register("HD/Comics/" + key + ".png", new TextAsset(Png(800, 450)));
                Resources.Register("SD/Comics/" + key + ".png", new TextAsset(Png(400, 225)));
            }
            using (Engine.PrefabScope())
                Resources.Register("Prefabs/Comics/Pusher", Img("Pusher", null).gameObject);
            // Comic 00's wipe: a screen-sized quad, wholly within its radius, scaled about its centre; its clip lasts 0.5 s.
            wipe = Engine.NewPrefab("Wipe").AddComponent<WipeMesh>();
            wipe.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { new Vector3(-8f, -4.5f), new Vector3(8f, -4.5f), new Vector3(8f, 4.5f), new Vector3(-8f, 4.5f) } };
            wipe.WipeRadius = 20f;
            wipe.gameObject.AddComponent<Animator>().runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = "Wipe", length = 0.5f } } };
            comicNpc = Engine.NewPrefab("ComicNpc").AddComponent<WorldNpc>();
            comicFan = Engine.NewPrefab("ComicFan").AddComponent<WorldNpc>();
            SceneManager.RegisterScene(Story, BuildStory);
            SceneManager.RegisterScene(Pusher, BuildPusher);
            SceneManager.RegisterScene(Smack, BuildSmack);
            SceneManager.RegisterScene(Transmitter, BuildTransmitter);
            SceneManager.RegisterScene("ComicSelect", BuildComicSelect);
            SceneManager.RegisterScene(TriggerComic, BuildTriggerComic);
            Scenes.RoomContent.Add((room, root) => { if (room == "Plaza") BuildPlaza(root); });
        }

        #region Comics

        /// <summary>
        /// A comic overlay: its page, its subtitle line and an Animator whose clip shows the black bars and the subtitles
        /// and, given an end time, fades to the comic's end. On the camera's canvas it stands in front of the main
        /// camera, one unit a screen pixel, as comics with touch pieces do; otherwise its units are screen pixels.
        /// </summary>
        private static Comic NewComic(string key, bool cameraCanvas, float endTime, params string[] lines)
        {
            new GameObject("Bootstrapper").AddComponent<Bootstrapper>();
            var comic = Node(key, null).AddComponent<Comic>();
            comic.CurrentSceneName = key;
            var camera = Camera.main;
            if (cameraCanvas && camera != null)
            {
                comic.transform.position = (Vector2)camera.transform.position;
                comic.transform.localScale = Vector3.one * (2f * camera.orthographicSize / Screen.height);
            }
            Page("Page", comic.transform, key);
            comic.SubtitleTextFader = Node("Subtitle", comic.transform).AddComponent<InfoTextFader>();
            Label("SubtitleText", comic.SubtitleTextFader.transform);
            var clip = new AnimationClip { name = "Play", length = endTime + 1f };
            clip.AddEvent(new AnimationEvent { functionName = "ShowBlackBars", time = 0.1f });
            for (int i = 0; i < lines.Length; i++)
                clip.AddEvent(new AnimationEvent { functionName = "ShowSubtitle", time = 0.3f + i, stringParameter = lines[i] });
            if (endTime > 0f)
                clip.AddEvent(new AnimationEvent { functionName = "FadeToEnd", time = endTime });
            Animate(comic.gameObject, clip);
            return comic;
        }

        /// <summary>The comic's art, loaded from the PNG of the active variant while shown (stored at SD size).</summary>
        private static PngLoader Page(string name, Transform parent, string key)
        {
            var page = Node(name, parent).AddComponent<PngLoader>();
            page.TexturePath = "Comics/" + key + ".png";
            page.SpriteRect = new Rect(0f, 0f, 400f, 225f);
            page.SpritePivot = new Vector2(0.5f, 0.5f);
            page.SpritePixelsPerUnit = 100f;
            page.TextureScaleFactor = 1f;
            return page;
        }

        private static void Fsm(Comic comic, FSMState start)
        {
            var owner = comic.gameObject.AddComponent<FSMOwner>();
            owner.FSM = comic.gameObject.AddComponent<FSM>();
            owner.FSM.startState = start;
        }

        /// <summary>A comic piece on layer UI with a box of that size (local units), at that place.</summary>
        private static GameObject Piece(string name, Transform parent, float x, float y, float w, float h, bool trigger = false)
        {
            var go = Node(name, parent);
            go.layer = LayerMask.NameToLayer("UI");
            go.transform.localPosition = new Vector3(x, y, 0f);
            var box = go.AddComponent<BoxCollider2D>();
            box.size = new Vector2(w, h);
            box.isTrigger = trigger;
            return go;
        }

        private static void BuildStory()
        {
            var comic = NewComic(Story, false, 2f, "Comic00_Line1", "Comic00_Line2");
            // The camera, which a comic trigger has following the hero, goes back to play; the wipe opens on it, its centre
            // half a unit up.
            comic.gameObject.AddComponent<Blackboard>();
            Fsm(comic, new FSMState("Story", new SetCameraMode(),
                new CreateWipeMesh { WipeMeshPrefab = wipe, WipeAnimation = wipe.GetComponent<Animator>().runtimeAnimatorController.animationClips[0], SaveWipeMeshAs = new BBGameObject { dataName = "Wipe" } },
                new SetWipeMeshCenter { WipeMesh = new BBGameObject { dataName = "Wipe" }, NewCenter = Vector3.up * 0.5f }));
        }

        /// <summary>Touches repel the Tonic (light, slowed by drag); it ends once the Tonic is in the goal.</summary>
        private static void BuildPusher()
        {
            var comic = NewComic(Pusher, false, 0f, "Comic05_Line1");
            var content = Node("Content", comic.transform);
            var tonic = Piece("Tonic", content.transform, 1000f, 540f, 80f, 80f);
            tonic.AddComponent<CanvasGroup>();
            var body = tonic.AddComponent<Rigidbody2D>();
            body.mass = 0.01f;
            body.drag = 2f;
            var goal = Piece("Goal", content.transform, 1350f, 540f, 300f, 1080f, true).GetComponent<BoxCollider2D>();
            var push = new FSMState("Push", new PusherGame { ContentParent = new BBGameObject { value = content } });
            push.AddTransition(new FSMState("Done", new EndComic { Comic = comic }), new ContainsPoint { Collider = goal, Point = tonic.transform });
            Fsm(comic, push);
        }

        /// <summary>A held key charges the smack (a short one fails and starts again), then taps fill the power gauge.</summary>
        private static void BuildSmack()
        {
            var comic = NewComic(Smack, false, 0f, "Comic06_Line1");
            var arm = Img("Arm", comic.transform);
            var gauge = Slider("PowerGauge", comic.transform);
            var owner = comic.gameObject.AddComponent<BehaviourTreeOwner>();
            owner.BT = comic.gameObject.AddComponent<BehaviourTree>();
            owner.BT.primeNode = new BTSequencer(
                new BTAction(new ChargeSmackGame { Node = arm.transform, ChargeRate = 30f }),
                new PowerGaugeGame { PowerGauge = gauge, decoratedNode = new BTCondition(new InputAny()) },
                new BTAction(new EndComic { Comic = comic }));
        }

        /// <summary>
        /// The touch pieces: a dial, a crate and two sliders whose waves the transmitter compares; a shot flies into its
        /// target as the comic opens, bursting there.
        /// </summary>
        private static void BuildTransmitter()
        {
            var comic = NewComic(Transmitter, true, 0f, "Comic11_Line1");
            var t = comic.transform;
            var dial = Piece("Dial", t, -500f, 200f, 160f, 160f).AddComponent<ComicRotatable>();
            var crate = Piece("Crate", t, -500f, -200f, 120f, 120f).AddComponent<ComicTranslatable>();
            crate.MoveSpeed = 0.1f;
            var positionSlider = Piece("PositionSlider", t, 300f, -300f, 80f, 80f).AddComponent<ComicSlidable>();
            var scaleSlider = Piece("ScaleSlider", t, 500f, -300f, 80f, 80f).AddComponent<ComicSlidable>();
            foreach (var slider in new[] { positionSlider, scaleSlider })
            {
                slider.Direction = Vector2.up;
                slider.DecaySpeed = 0f;
            }
            var positionWave = Img("PositionWave", t).gameObject.AddComponent<UpdatePositionYFromSlidable>();
            positionWave.Slidable = positionSlider;
            var scaleWave = Img("ScaleWave", t).gameObject.AddComponent<UpdateScaleYFromSlidable>();
            scaleWave.Slidable = scaleSlider;
            var success = Label("SuccessText", t, "Transmitting");
            success.gameObject.SetActive(false);

            Piece("Target", t, -300f, 350f, 60f, 120f, true);
            var shot = Piece("Shot", t, -700f, 350f, 20f, 20f, true).AddComponent<ComicProjectile>();
            using (Engine.PrefabScope())
            {
                shot.SpawnOnHit = Node("Impact", null, typeof(ParticleSystem), typeof(ComicParticleSystem), typeof(ParticleSystemAutoDestroyer));
                var burst = shot.SpawnOnHit.GetComponent<ParticleSystem>().main;
                burst.loop = false;
                burst.duration = 0.5f;
            }

            var tune = new FSMState("Tune", Show(dial), Show(crate), Show(positionSlider), Show(scaleSlider));
            tune.AddTransition(new FSMState("Transmit", new EndComic { Comic = comic }),
                new TransmitterGame { PositionWave = positionWave, ScaleWave = scaleWave, SuccessText = success });
            Fsm(comic, tune);
        }

        /// <summary>The comic trigger's: it plays comic 00, which takes the hero through the Alley's door, then ends.</summary>
        private static void BuildTriggerComic()
        {
            var comic = Node(TriggerComic, null).AddComponent<Comic>();
            comic.CurrentSceneName = TriggerComic;
            var alley = DoorGraph.Instance.Rooms.First(r => r.name == "Alley").Doors[0];
            Fsm(comic, new FSMState("Story", PlayTask(Story, alley)).AddTransition(new FSMState("End", new EndComic { Comic = comic })));
        }

        private static UpdateComicMovable Show(ComicMovable movable) => new UpdateComicMovable { Movable = movable, EffectMode = UpdateComicMovable.Mode.Show };

        #endregion

        private static void BuildComicSelect()
        {
            var menu = Node("ComicSelect", null).AddComponent<ComicSelectMenu>();
            menu.CurrentSceneName = "ComicSelect";
            for (int i = 0; i < Keys.Length; i++)
            {
                string key = Keys[i];
                var panel = Node("Comic" + key, menu.transform).AddComponent<ComicSelectPanel>();
                panel.ComicUnlockItemID = Items.Id(FirstComicItem + i);
                panel.Screenshot = Page("Screenshot", panel.transform, key).GetComponent<UnityEngine.UI.Image>();
                panel.QuestionMark = Label("QuestionMark", panel.transform, "?");
                panel.QuestionMark.gameObject.SetActive(false);
                panel.NameLabel = Localized("ComicName", panel.transform, "Comic_" + key);
                panel.DescriptionLabel = Localized("ComicDescription", panel.transform, "Comic_" + key + "_Description");
                panel.ReadButton = Button("Read" + key, panel.transform, () => menu.PlayComic(key));
            }
            Button("ComicSelectBackButton", menu.transform, menu.Close);
        }

        private static void BuildPlaza(Transform room)
        {
            // At the east end, off the way in from the door; the hero is walked to its target, and its comic takes him on.
            var trigger = new GameObject("ComicTrigger");
            trigger.transform.SetParent(room, false);
            trigger.transform.localPosition = new Vector3(7.5f, 3f, 0f);
            trigger.layer = LayerMask.NameToLayer("HeroTrigger");
            var box = trigger.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = Vector2.one;
            var comicTrigger = trigger.AddComponent<ComicTrigger>();
            comicTrigger.ComicKey = TriggerComic;
            comicTrigger.TargetLocation = trigger.transform.position + new Vector3(0f, -1.5f, 0f);

            // Spoken to, ComicNpc plays comic 00 (owned from then on), which ends through the Alley's door; ComicFan plays
            // the mini-game comics in turn, one a talk.
            var alley = DoorGraph.Instance.Rooms.First(r => r.name == "Alley").Doors[0];
            Npc(room, "ComicNpc", -8f, 2.5f, comicNpc, Listen(comicNpc), Play(Story, alley));
            Npc(room, "ComicFan", -8f, -2.5f, comicFan, Listen(comicFan), Play(Pusher), Listen(comicFan), Play(Smack), Listen(comicFan), Play(Transmitter));
        }

        private static void Npc(Transform room, string name, float x, float y, WorldNpc node, params Node[] tree)
        {
            var go = new GameObject(name);
            go.transform.SetParent(room, false);
            go.transform.localPosition = new Vector3(x, y, 0f);
            var sprite = new GameObject("Sprite", typeof(AnimationTriggerHandler));
            sprite.transform.SetParent(go.transform, false);
            sprite.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite(name, 60, 120);
            var npc = go.AddComponent<Npc>();
            npc.SpriteTransform = sprite.transform;
            npc.SoundPrefix = name;
            npc.EntityInfo = new EntityInfo { Portrait = Scenes.BlankSprite(name + "Portrait"), NameKey = EntityNameKey.Char_Name_Agile };
            npc.Node = node;
            var owner = go.AddComponent<BehaviourTreeOwner>();
            owner.BT = go.AddComponent<BehaviourTree>();
            owner.BT.primeNode = new BTSequencer(tree);
        }

        private static Node Listen(WorldNpc npc) => new BTCondition(new NpcEventListener { Npc = npc }, true);

        private static Node Play(string key, DoorNode door = null) => new BTAction(PlayTask(key, door));

        private static PlayComic PlayTask(string key, DoorNode door = null)
            => new PlayComic { ComicKey = key, ComicItemID = Items.Id(FirstComicItem + System.Array.IndexOf(Keys, key)), NextDoorNode = door };

        #region PNG bytes

        /// <summary>A blank (black, 8-bit grey) PNG of that size.</summary>
        public static byte[] Png(int width, int height)
        {
            var png = new List<byte> { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            void Chunk(string type, byte[] data)
            {
                var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
                png.AddRange(BigEndian(data.Length));
                png.AddRange(body);
                png.AddRange(BigEndian((int)Crc(body)));
            }
            Chunk("IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
            var pixels = new MemoryStream();
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
                zlib.Write(new byte[(width + 1) * height]);
            Chunk("IDAT", pixels.ToArray());
            Chunk("IEND", new byte[0]);
            return png.ToArray();
        }

        private static byte[] BigEndian(int v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

        private static uint Crc(byte[] data)
        {
            uint c = ~0u;
            foreach (byte b in data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                    c = (c >> 1) ^ (0xEDB88320u & (uint)-(int)(c & 1));
            }
            return ~c;
        }

        #endregion
    }
}
