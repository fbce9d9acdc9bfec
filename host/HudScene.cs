/*
 * Builds the Game scene's HUD under a parent and returns its Hud component with every field wired
 * to a newly made child object. Build creates the four corner panels and fills them, then adds the
 * enemy bar, the dialogue and new-item panels, and a set of templates made inside
 * Engine.PrefabScope that the Hud copies later. All objects come from the public builders at the
 * end, which the overlays reuse, and from private helpers for repeated shapes. Animated objects
 * get an Animator whose controller holds exactly the clips passed to Animate. Item slots read
 * their UIInfo from a registered item prefab, so a path with nothing registered leaves that slot's
 * ItemUIInfo null.
 */
using System;
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.UI.Hud;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The HUD of the Game scene as the scene holds it: the four sliding corners with the health, super, item and
    /// pause panels, the enemy bar, dialogue and new-item panels, and the prefabs the Hud instantiates (title bars,
    /// go arrows, piece completions, health containers). Clips are placeholders whose "Trigger" events drive them.
    /// </summary>
    public static class HudScene
    {
        /// <summary>
        /// Wires the Hud in one pass. Only the fields assigned here are set, and the comic skip
        /// button goes under the given parent rather than under the Hud.
        /// </summary>
        public static Hud Build(Transform parent, Hero hero)
        {
            var go = Node("Hud", parent);
            var hud = go.AddComponent<Hud>();
            var t = go.transform;
            // Background and RedFlashes both start at alpha 0, so neither shows until something
            // raises its CanvasGroup alpha.
            hud.Background = Node("Background", t, typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            hud.Background.alpha = 0f;
            // Img returns the Image. A CanvasGroup is added beside it so the flash can be faded as
            // a whole.
            hud.RedFlashes = Img("RedFlashes", t).gameObject.AddComponent<CanvasGroup>();
            hud.RedFlashes.alpha = 0f;
            // Each corner is a 600 by 250 RectTransform under the Hud root, and the panels below
            // go inside them.
            hud.TopLeft = Corner("TopLeft", t);
            hud.TopRight = Corner("TopRight", t);
            hud.BottomLeft = Corner("BottomLeft", t);
            hud.BottomRight = Corner("BottomRight", t);

            // Top left: on foot the face, hearts and super bar; driving the car's health, heat and rockets.
            var free = Node("FreePanel", hud.TopLeft).AddComponent<BELTENIX.GameModeSwitch>();
            // FreePanel and CarPanel both sit under TopLeft. Each GameModeSwitch is tagged with
            // the mode it belongs to: Free for the on-foot panel, Driving for the car panel.
            free.ActiveMode = BELTENIX.GameMode.Free;
            var face = Node("HeroFace", free.transform).AddComponent<HeroFaceController>();
            face.FaceNormal = Scenes.BlankSprite("FaceNormal");
            face.FaceHurt = Scenes.BlankSprite("FaceHurt");
            face.FaceSuper = Scenes.BlankSprite("FaceSuper");
            // One container template is made here and shared by the hero's HealthBar and the car's
            // HealthBar.
            var containerPrefab = ContainerPrefab();
            hud.HealthBar = Node("HealthBar", free.transform).AddComponent<HealthBar>();
            hud.HealthBar.ContainerPrefab = containerPrefab;
            // The SuperBar is added bare. No field is wired and the Hud keeps no reference to it.
            Node("SuperBar", free.transform).AddComponent<SuperBar>();
            var car = Node("CarPanel", hud.TopLeft).AddComponent<BELTENIX.GameModeSwitch>();
            car.ActiveMode = BELTENIX.GameMode.Driving;
            hud.CarHealthBar = Node("CarHealthBar", car.transform).AddComponent<HealthBar>();
            hud.CarHealthBar.ContainerPrefab = containerPrefab;
            hud.CarHeatBar = Node("CarHeatBar", car.transform).AddComponent<HeatBar>();
            hud.CarHeatBar.Fill = Img("HeatFill", hud.CarHeatBar.transform);
            hud.CarRocketPanel = Node("CarRocketPanel", car.transform).AddComponent<RocketPanel>();
            hud.CarRocketPanel.RocketFill1 = Img("RocketFill1", hud.CarRocketPanel.transform);
            hud.CarRocketPanel.RocketFill2 = Img("RocketFill2", hud.CarRocketPanel.transform);
            hud.CarRocketPanel.RocketFill3 = Img("RocketFill3", hud.CarRocketPanel.transform);

            // Top right: pause button, coins, quest item and quest timer.
            hud.PauseButton = Node("PauseButton", hud.TopRight).AddComponent<PauseButton>();
            // The Image and Button are added after the PauseButton component. The Button's
            // targetGraphic is not set here, unlike in the Button builder.
            hud.PauseButton.gameObject.AddComponent<Image>();
            hud.PauseButton.gameObject.AddComponent<Button>();
            hud.PauseButton.Notification = Img("Notification", hud.PauseButton.transform);
            // The clear clip lasts 0.5 s and sends Trigger("Done") at its very end. The two loops
            // have no events.
            Animate(hud.PauseButton.gameObject, Loop("Idle"), Loop("PauseButtonNotification"),
                Clip("PauseButtonNotificationClear", 0.5f, (0.5f, "Done")));
            // The fader is keyed to Status.CoinsID, and its panel takes the Coins prefab's UIInfo
            // from Prefabs/Items/Coins.
            var coins = Node("CoinsFader", hud.TopRight).AddComponent<ItemFader>();
            coins.ItemID = Status.CoinsID;
            ItemSlot<ItemPanel>("CoinsPanel", coins.transform, "Prefabs/Items/Coins");
            // A null path makes ItemPart return null without loading anything, so the quest item
            // slot starts with no ItemUIInfo.
            var questItem = ItemSlot<QuestItemPanel>("QuestItem", hud.TopRight, null);
            // LabelColorMaxed is the label colour QuestItemPanel uses once the amount is maxed.
            questItem.LabelColorMaxed = Color.green;
            // The CanvasGroup is passed to Node so it exists before the HudTimer component is
            // added.
            var timer = Node("Timer", hud.TopRight, typeof(CanvasGroup)).AddComponent<HudTimer>();
            Label("TimerLabel", timer.transform);
            Animate(timer.gameObject, Loop("Idle"), Clip("TimerStart", 0.5f));

            // Bottom left: consumables; bottom right: the super buttons.
            Consumable("HealthConsumable", hud.BottomLeft);
            // Each consumable slot loads its prefab from Prefabs/Items/Consumables/ followed by
            // the name, for example Prefabs/Items/Consumables/SuperConsumable.
            Consumable("SuperConsumable", hud.BottomLeft);
            var superButton = Node("SuperModeButton", hud.BottomRight).AddComponent<SuperModeButton>();
            // Two sprites: index 0 is Super0 and index 1 is Super1.
            superButton.SuperButtonSprites = new[] { Scenes.BlankSprite("Super0"), Scenes.BlankSprite("Super1") };
            // The listener goes on the Button found on the same object; this code does not add
            // that Button itself.
            superButton.GetComponent<Button>().onClick.AddListener(hud.SuperModeButtonPressed);
            // Each super move button takes the hero's item IDs for the first and the Mk2 level of
            // its move, plus the Hud handler that runs when it is pressed.
            SuperMove("PowerFistButton", hud.BottomRight, hero.PowerFist1ItemID, hero.PowerFist2ItemID, hud.PowerFistButtonPressed);
            SuperMove("BattleCryButton", hud.BottomRight, hero.BattleCry1ItemID, hero.BattleCry2ItemID, hud.BattleCryButtonPressed);
            SuperMove("SpiritStrikeButton", hud.BottomRight, hero.SpiritStrike1ItemID, hero.SpiritStrike2ItemID, hud.SpiritStrikeButtonPressed);

            // The enemy bar hangs off the Hud root, outside any corner.
            hud.EnemyHealthBar = Node("EnemyHealthBar", t).AddComponent<EnemyHealthBar>();
            hud.EnemyHealthBar.Portrait = Img("EnemyPortrait", hud.EnemyHealthBar.transform);
            hud.EnemyHealthBar.NameLabel = Localized("EnemyName", hud.EnemyHealthBar.transform);
            // The enemy health slider has only a fill image; no handle or background is made.
            hud.EnemyHealthBar.HealthBar = Slider("EnemyHealth", hud.EnemyHealthBar.transform);
            hud.EnemyHealthBar.HealthBarWhiteFill = Img("EnemyWhiteFill", hud.EnemyHealthBar.transform);

            // Dialogue and new-item panels: a tap anywhere on them goes on.
            var dialogue = Node("Dialogue", t, typeof(CanvasGroup)).AddComponent<Dialogue>();
            dialogue.Face = Img("Face", dialogue.transform);
            dialogue.Speaker = Localized("Speaker", dialogue.transform);
            dialogue.Text = Localized("Line", dialogue.transform);
            // The Button has no targetGraphic; its only job is to turn a tap on the panel into a
            // call.
            dialogue.gameObject.AddComponent<Button>().onClick.AddListener(dialogue.TryContinue);
            var newItem = Node("NewItemPanel", t, typeof(CanvasGroup)).AddComponent<NewItemPanel>();
            newItem.ItemImage = Img("NewItemImage", newItem.transform);
            newItem.DescriptionLabel = Localized("NewItemDescription", newItem.transform);
            newItem.gameObject.AddComponent<Button>().onClick.AddListener(newItem.Dismiss);

            // Objects made while this scope is open become the templates stored in the Hud's
            // prefab fields. They have no parent, and the scope closes when the using block ends.
            using (Engine.PrefabScope())
            {
                hud.TitleBarPrefab = TitleBar<TitleBar>("TitleBar");
                hud.TitleBarQuestFailedPrefab = TitleBar<TitleBarQuestFailed>("TitleBarQuestFailed");
                // Only the quest-failed variant gets a Reason label, added after TitleBar has
                // already wired Text1 and Text2.
                hud.TitleBarQuestFailedPrefab.Reason = Localized("Reason", hud.TitleBarQuestFailedPrefab.transform);
                hud.GoArrowUp = GoArrow("GoArrowUp");
                hud.GoArrowDown = GoArrow("GoArrowDown");
                hud.GoArrowLeft = GoArrow("GoArrowLeft");
                hud.GoArrowRight = GoArrow("GoArrowRight");
                // Each completion template carries six clips: Idle, the whole-item clip, and the
                // four piece clips.
                hud.HeartPieceCompletionPrefab = Completion<HeartPieceCompletion>("HeartContainer", "HeartPiece");
                hud.SuperPieceCompletionPrefab = Completion<SuperPieceCompletion>("SuperTank", "SuperPiece");
            }

            // The comic skip button lives beside the Hud, which a comic hides.
            hud.SkipButton = Button("SkipButton", parent, null);
            // The Hud is returned fully wired. The prefab templates are reachable only through its
            // fields.
            return hud;
        }

        #region Builders shared with the overlays

        /// <summary>
        /// Every node is created with a RectTransform. A null parent leaves the object at the root,
        /// which the template builders rely on. Parenting with worldPositionStays false keeps the
        /// local layout, and the extra components are added in the order given.
        /// </summary>
        public static GameObject Node(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name, typeof(RectTransform));
            if (parent != null) go.transform.SetParent(parent, false);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        /// <summary>
        /// The image's sprite is a blank sprite named after the object, for example "HeatFill".
        /// </summary>
        public static Image Img(string name, Transform parent)
        {
            var image = Node(name, parent).AddComponent<Image>();
            image.sprite = Scenes.BlankSprite(name);
            return image;
        }

        /// <summary>
        /// Each label gets its own new Font("Arial") and the given starting text.
        /// </summary>
        public static Text Label(string name, Transform parent, string text = "")
        {
            var label = Node(name, parent).AddComponent<Text>();
            label.font = new Font("Arial");
            label.text = text;
            return label;
        }

        /// <summary>
        /// Returns the LocalizeText, not the Text; the Text sits on the same object.
        /// </summary>
        public static LocalizeText Localized(string name, Transform parent, string key = "")
        {
            var text = Label(name, parent).gameObject.AddComponent<LocalizeText>();
            text.Key = key;
            return text;
        }

        /// <summary>A button with an image, pressing it runs the action (as its scene's persistent listener would).</summary>
        public static Button Button(string name, Transform parent, UnityAction onClick)
        {
            // A null onClick leaves the button with no listener, as the comic SkipButton has.
            var image = Img(name, parent);
            var button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            if (onClick != null) button.onClick.AddListener(onClick);
            return button;
        }

        public static Slider Slider(string name, Transform parent)
        {
            // Only fillRect is wired, to a child image named "Fill".
            var slider = Node(name, parent).AddComponent<Slider>();
            slider.fillRect = Img("Fill", slider.transform).rectTransform;
            return slider;
        }

        /// <summary>A placeholder clip: events at the given times send "Trigger" with the key.</summary>
        public static AnimationClip Clip(string name, float length, params (float time, string key)[] triggers)
        {
            // The clip has a name, a length and events, but no curves. For example, Clip("Slide",
            // 2f, (2f, "Done")) makes a 2 s clip with one event at 2 s calling Trigger("Done").
            var clip = new AnimationClip { name = name, length = length };
            foreach (var (time, key) in triggers)
                clip.AddEvent(new AnimationEvent { functionName = "Trigger", time = time, stringParameter = key });
            return clip;
        }

        /// <summary>
        /// A looping clip with its default length and no events.
        /// </summary>
        public static AnimationClip Loop(string name) => new AnimationClip { name = name, isLooping = true };

        public static Animator Animate(GameObject go, params AnimationClip[] clips)
        {
            // An Animator already on the object is reused. Its controller is replaced outright, so
            // a second Animate call on the same object drops the clips from the first.
            var animator = go.GetComponent<Animator>();
            if (animator == null) animator = go.AddComponent<Animator>();
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = clips };
            return animator;
        }

        /// <summary>The component of an item prefab registered at its resource path, or null.</summary>
        public static T ItemPart<T>(string path) where T : Component
        {
            // Returns null when the path is null, when nothing is registered at that path, or when
            // the prefab lacks a T component.
            var prefab = path != null ? Resources.Load<GameObject>(path) : null;
            return prefab != null ? prefab.GetComponent<T>() : null;
        }

        /// <summary>An item panel showing the item of that prefab: its icon and amount label.</summary>
        public static T ItemSlot<T>(string name, Transform parent, string itemPath) where T : ItemPanel
        {
            // The slot builder works for ItemPanel and its subclasses, such as QuestItemPanel.
            var panel = Node(name, parent).AddComponent<T>();
            panel.ItemUIInfo = ItemPart<UIInfo>(itemPath);
            panel.Icon = Img(name + "Icon", panel.transform);
            panel.AmountLabel = Label(name + "Amount", panel.transform);
            // The amount is always shown on HUD slots.
            panel.ForceShowAmount = true;
            return panel;
        }

        #endregion

        private static RectTransform Corner(string name, Transform parent)
        {
            // The cast holds because Node always creates its object with a RectTransform.
            var corner = (RectTransform)Node(name, parent).transform;
            corner.sizeDelta = new Vector2(600f, 250f);
            return corner;
        }

        private static void Consumable(string item, Transform parent)
        {
            // The same path feeds both the slot's UIInfo and the ConsumableButton's Consumable, so
            // both describe one item prefab.
            string path = "Prefabs/Items/Consumables/" + item;
            var slot = ItemSlot<ItemPanel>(item + "Button", parent, path);
            var button = slot.gameObject.AddComponent<ConsumableButton>();
            button.Consumable = ItemPart<Consumable>(path);
            button.DisableWhenDriving = true;
            // The Use clip is kept on the button and also handed to the Animator beside Idle, so
            // both refer to the same clip object.
            button.UseAnimation = Clip("Use", 0.5f);
            Animate(slot.gameObject, Loop("Idle"), button.UseAnimation);
            // Pressing the slot calls ConsumableButton.Consume.
            slot.gameObject.AddComponent<Button>().onClick.AddListener(button.Consume);
        }

        private static void SuperMove(string name, Transform parent, UnityGuid move, UnityGuid mk2, UnityAction pressed)
        {
            // The icon sprites are named after the button with a 1 or 2 appended, for example
            // PowerFistButton1 and PowerFistButton2.
            var button = Node(name, parent).AddComponent<SuperMoveButton>();
            button.SuperMoveItemID = move;
            button.SuperMoveMk2ItemID = mk2;
            button.Icon = Img(name + "Icon", button.transform);
            button.SuperMoveIcon = Scenes.BlankSprite(name + "1");
            button.SuperMoveMk2Icon = Scenes.BlankSprite(name + "2");
            button.GetComponent<Button>().onClick.AddListener(pressed);
        }

        private static HealthContainer ContainerPrefab()
        {
            // The container has its own prefab scope because Build calls this before its own scope
            // is open. Returning from inside the using block still closes the scope.
            using (Engine.PrefabScope())
            {
                var container = Node("HealthContainer", null).AddComponent<HealthContainer>();
                container.Fill = Img("Fill", container.transform);
                return container;
            }
        }

        private static T TitleBar<T>(string name) where T : TitleBar
        {
            // Both title bar types get the same two clips: Slide ends with Done at 2 s, and
            // SlideFailed ends with Done at 2.5 s.
            var bar = Node(name, null).AddComponent<T>();
            bar.Text1 = Localized("Text1", bar.transform);
            bar.Text2 = Localized("Text2", bar.transform);
            Animate(bar.gameObject, Clip("Slide", 2f, (2f, "Done")), Clip("SlideFailed", 2.5f, (2.5f, "Done")));
            return bar;
        }

        private static GoArrow GoArrow(string name)
        {
            // An arrow is an image child plus a 1.5 s Go clip that ends with Done.
            var arrow = Node(name, null).AddComponent<GoArrow>();
            Img("Arrow", arrow.transform);
            Animate(arrow.gameObject, Clip("Go", 1.5f, (1.5f, "Done")));
            return arrow;
        }

        /// <summary>A piece completion: "&lt;whole&gt;" and "&lt;piece&gt;1".."4" clips that shake halfway and end with Done.</summary>
        private static T Completion<T>(string whole, string piece) where T : Component
        {
            // The object is named after the component type, for example HeartPieceCompletion. In
            // the clip array, index 0 is Idle, index 1 is the whole-item clip and indexes 2 to 5
            // hold the pieces. For i = 1 the loop stores HeartPiece1 in clips[2]; for i = 4 it
            // stores HeartPiece4 in clips[5].
            var completion = Node(typeof(T).Name, null).AddComponent<T>();
            Img("Art", completion.transform);
            var clips = new AnimationClip[6];
            clips[0] = Loop("Idle");
            clips[1] = Clip(whole, 1f, (0.5f, "Shake"), (1f, "Done"));
            for (int i = 1; i <= 4; i++) clips[i + 1] = Clip(piece + i, 1f, (0.5f, "Shake"), (1f, "Done"));
            Animate(completion.gameObject, clips);
            return completion;
        }
    }
}
