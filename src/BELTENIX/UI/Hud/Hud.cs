/*
 * Drives the gameplay HUD: slides the four corner panels in and out, tints a red overlay by the
 * hero's or car's health and flashes it on damage, plays heart and super-piece completion
 * animations one at a time from a queue, and spawns title bars and direction arrows under its own
 * transform. Show/hide tweens carry this component as their DOTween id and red flash tweens carry
 * the RedFlashes group, so either kind can be killed without stopping the other. The button
 * handlers forward to the hero's super mode and attack queue and report quest progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BELTENIX.UI.Comics;
using UnityEngine.UI;
using DG.Tweening;
using BELTENIX.Driving;
using NodeCanvas.Variables;
using BELTENIX.Quests;
using UnityEngine.Serialization;

namespace BELTENIX.UI.Hud
{
    public class Hud : MonoBehaviour
    {
        public const float SUPER_FLASH_INTERVAL = 0.0666f;
        
        private const float COMPLETION_ANIMATION_DELAY = 0.25f;
        private const float RED_FLASH_FADE_TIME = 1.0f;
        /// <summary>
        /// Delay before a death flash begins to fade, so the overlay stays bright for five seconds
        /// after the killing blow.
        /// </summary>
        private const float RED_FLASH_DEATH_TIME = 5.0f;
        /// <summary>
        /// Health fractions at or below which the resting overlay opacity becomes 0.25 (low) and
        /// 0.5 (critical).
        /// </summary>
        private const float RED_FLASH_LOW_THRESHOLD = 0.5f;
        private const float RED_FLASH_CRITICAL_THRESHOLD = 0.25f;

        /// <summary>
        /// Quest event names sent with QuestEventType.Super when the matching button is pressed;
        /// they are serialized, so the scene may hold other values.
        /// </summary>
        public string QuestEventPowerFist = "SuperMovePowerFist";
        public string QuestEventBattleCry = "SuperMoveBattleCry";
        public string QuestEventSpiritStrike = "SuperMoveSpiritStrike";
        
        /// <summary>
        /// Seconds taken by both the show and hide slides and by the overlay fade that runs
        /// alongside them.
        /// </summary>
        [FormerlySerializedAs("Duration")]
        public float ShowHideDuration = 1.0f;
        
        public RectTransform TopLeft;
        public RectTransform TopRight;
        public RectTransform BottomLeft;
        public RectTransform BottomRight;

        public PauseButton PauseButton;
        public CanvasGroup Background;
        public CanvasGroup RedFlashes;
        
        public HealthBar HealthBar;
        public HealthBar CarHealthBar;
        public HeatBar CarHeatBar;
        public RocketPanel CarRocketPanel;
        public EnemyHealthBar EnemyHealthBar;
        
        public TitleBar TitleBarPrefab;
        public TitleBarQuestFailed TitleBarQuestFailedPrefab;
        
        public GoArrow GoArrowUp;
        public GoArrow GoArrowDown;
        public GoArrow GoArrowLeft;
        public GoArrow GoArrowRight;
        
        public HeartPieceCompletion HeartPieceCompletionPrefab;
        public SuperPieceCompletion SuperPieceCompletionPrefab;

        public Button SkipButton;
        
        /// <summary>
        /// Invoked once for each finished completion animation, before the next queued one is
        /// scheduled.
        /// </summary>
        public System.Action<CompletionAnimationInfo> CompletionAnimationDone;
        
        /// <summary>
        /// Holds completion requests while one is playing; isAnimating stays true from the first
        /// dequeue until a finished callback finds this queue empty.
        /// </summary>
        private Queue<CompletionAnimationInfo> animationQueue = new Queue<CompletionAnimationInfo>();

        /// <summary>
        /// Resting alpha of the red overlay, set by UpdateBaseRedFlash; Show fades to it and every
        /// flash fades back to it. It stays 0 until the first hero health change.
        /// </summary>
        private float redFlashBaseOpacity;
        private bool isAnimating;

		#region Properties

		public Dialogue Dialogue { get; private set; }
        public NewItemPanel NewItemPanel { get; private set; }

		#endregion

		#region Event Messages

		private void Awake()
		{
		    Dialogue = GetComponentInChildren<Dialogue>();
		    NewItemPanel = GetComponentInChildren<NewItemPanel>();

            // Only hero health changes refresh the overlay, even though the tint may be computed
            // from the car's health.
            Gameplay.Instance.Hero.Health.OnChanged += OnHeroHealthChanged;

		    // Starts the hide from Awake; Start then calls Show, whose DOTween.Kill(this, true)
		    // completes this hide at once, snapping the panels to their hidden offsets, so the HUD
		    // enters from there.
		    Hide();
            
            HideSkipButton();
        }

		private void Start()
		{
            Show();
        }

        private void OnDestroy()
        {
            Gameplay.Instance.Hero.Health.OnChanged -= OnHeroHealthChanged;
        }
        
        #endregion
		
		#region Button Actions
        
        public void SuperModeButtonPressed()
        {
            Gameplay.Instance.Hero.Super.TryStart();
        }
        
        public void PowerFistButtonPressed()
        {
            Gameplay.Instance.Hero.AttackQueue.TryAddAttack(Hero.AttackType.PowerFist);
            Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.Super, QuestEventPowerFist);
        }

        public void BattleCryButtonPressed()
        {
            Gameplay.Instance.Hero.AttackQueue.TryAddAttack(Hero.AttackType.BattleCry);
            Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.Super, QuestEventBattleCry);
        }

        public void SpiritStrikeButtonPressed()
        {
            Gameplay.Instance.Hero.AttackQueue.TryAddAttack(Hero.AttackType.SpiritStrike);
            Gameplay.Instance.Quests.NotifyProgress(this, QuestEventType.Super, QuestEventSpiritStrike);
        }
        
        #endregion

        /// <summary>
        /// Called by each completion prefab when it finishes; schedules the next queued animation
        /// after a short pause, or clears isAnimating when nothing is waiting.
        /// </summary>
        private void OnCompletionAnimationDone(CompletionAnimationInfo info)
        {
            if (CompletionAnimationDone != null)
            {
                CompletionAnimationDone(info);
            }

            if (animationQueue.Count > 0)
            {
                // isAnimating stays true during the pause, so requests enqueued in this gap wait
                // their turn instead of starting a second animation alongside.
                StartCoroutine(DelayAnimation());
            }
            else
            {
                isAnimating = false;
            }
        }

        private IEnumerator DelayAnimation()
        {
            yield return new WaitForSeconds(COMPLETION_ANIMATION_DELAY);
            PlayNextCompletionAnimation();
        }

        private void PlayNextCompletionAnimation()
        {
            if (animationQueue.Count > 0)
            {
                isAnimating = true;
                PlayCompletion(animationQueue.Dequeue());
            }
        }

        /// <summary>
        /// Queues a heart or super completion and starts it at once only when no animation is
        /// playing or waiting on the delay.
        /// </summary>
        public void EnqueueCompletionAnimation(CompletionAnimationInfo.AnimationType animationType, int pieceCount = 0)
        {
            // Default to showing 1 piece (so we don't show 4 pieces when it should say 5,9,13, etc.)
            if (pieceCount > 4)
            {
                // Wraps counts above 4 into 1 to 4: 5 gives (4 % 4) + 1 = 1, 8 gives (7 % 4) + 1 =
                // 4, 9 gives 1. Counts of 4 or less, including 0 and negatives, pass through
                // unchanged.
                pieceCount = (pieceCount - 1) % 4 + 1;
            }

            animationQueue.Enqueue(new CompletionAnimationInfo()
            {
                Type = animationType,
                Pieces = pieceCount
            });

            if (!isAnimating)
            {
                PlayNextCompletionAnimation();
            }
        }

        private void PlayCompletion(CompletionAnimationInfo info)
        {
            // Any type other than Heart uses the super prefab.
            IPieceCompletion completion = null;
            if (info.Type == CompletionAnimationInfo.AnimationType.Heart)
            {
                completion = Instantiate(HeartPieceCompletionPrefab);
            }
            else
            {
                completion = Instantiate(SuperPieceCompletionPrefab);
            }

            // SetParent keeps the world transform by default, so scale and anchored position are
            // reset afterwards to place the piece at its anchors at unit scale.
            completion.transform.SetParent(transform);
            completion.transform.localScale = Vector3.one;

            var rect = completion.gameObject.GetComponent<RectTransform>();
            rect.anchoredPosition = Vector2.zero;

            completion.PlayCompletionAnimation(info, OnCompletionAnimationDone);
        }

		#region Show/Hide

		public void Show()
        {
            // Killing with completion snaps a running show or hide to its end (a hide's OnComplete
            // deactivates the object) before the object is reactivated and the new slide begins.
            DOTween.Kill(this, true);

            gameObject.SetActive(true);

            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0.0f, RedFlashes.DOFade(redFlashBaseOpacity, ShowHideDuration));
            // Zero offsets put each corner panel back at its laid-out place; OutBack overshoots
            // slightly before settling.
            sequence.Insert(0.0f, DOTween.To(() => TopLeft.offsetMin, v => TopLeft.offsetMin = v, new Vector2(0.0f, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => TopRight.offsetMax, v => TopRight.offsetMax = v, new Vector2(0.0f, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => BottomLeft.offsetMin, v => BottomLeft.offsetMin = v, new Vector2(0.0f, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => BottomRight.offsetMax, v => BottomRight.offsetMax = v, new Vector2(0.0f, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.SetId(this);
        }

        public void Hide()
        {
            DOTween.Kill(this, true);

            Sequence sequence = DOTween.Sequence();
            sequence.Insert(0.0f, RedFlashes.DOFade(0.0f, ShowHideDuration));
            // Each target moves one offset by the panel's own size, read when Hide is called: top
            // left's offsetMin.x to minus its width, top right's offsetMax.y to its height, bottom
            // left's offsetMin.y to minus its height, bottom right's offsetMax.x to its width.
            // Show returns these to zero.
            sequence.Insert(0.0f, DOTween.To(() => TopLeft.offsetMin, v => TopLeft.offsetMin = v, new Vector2(-TopLeft.rect.width, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => TopRight.offsetMax, v => TopRight.offsetMax = v, new Vector2(0.0f, TopRight.rect.height), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => BottomLeft.offsetMin, v => BottomLeft.offsetMin = v, new Vector2(0.0f, -BottomLeft.rect.height), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.Insert(0.0f, DOTween.To(() => BottomRight.offsetMax, v => BottomRight.offsetMax = v, new Vector2(BottomRight.rect.width, 0.0f), ShowHideDuration).SetEase(Ease.OutBack));
            sequence.SetId(this);
            // Deactivation happens only when the hide reaches its end or is killed with
            // completion, as Show does.
            sequence.OnComplete(() => { gameObject.SetActive(false); });
        }
        #endregion

        public void ShowSkipButton(Comic comic)
        {
            SkipButton.gameObject.SetActive(true);
            // The comic pushed last, on top, takes the button from any under it.
            SkipButton.onClick.RemoveAllListeners();
            SkipButton.onClick.AddListener(comic.Skip);
        }

        public void HideSkipButton()
        {
            SkipButton.gameObject.SetActive(false);
            SkipButton.onClick.RemoveAllListeners();
        }
        
        public void ForceShowItemFaders()
        {
            // Searches under Gameplay.Instance.Hud; GetComponentsInChildren without
            // includeInactive returns only faders on active objects.
            foreach (var itemFader in Gameplay.Instance.Hud.GetComponentsInChildren<ItemFader>())
            {
                itemFader.Show(true);
            }
        }

        public void ForceResumeItemFaders()
        {
            foreach (var itemFader in Gameplay.Instance.Hud.GetComponentsInChildren<ItemFader>())
            {
                itemFader.Resume(true);
            }
        }

		#region Red Flashes

        /// <summary>
        /// Runs for heals and damage alike: the resting tint is refreshed every time, but only a
        /// loss flashes and vibrates.
        /// </summary>
        public void OnHeroHealthChanged(int delta)
        {
            UpdateBaseRedFlash();

            if (delta < 0)
            {
                if (Gameplay.Instance.Hero.Health.IsDead())
                {
                    // A death flash holds the bright overlay for RED_FLASH_DEATH_TIME before
                    // fading; any other hit starts fading straight away.
                    FlashRed(RED_FLASH_DEATH_TIME);
                }
                else
                {
                    FlashRed(0.0f);
                }
                
                BeltenixGame.Vibrate();
            }
        }
        
        private void UpdateBaseRedFlash()
        {
            float percentage = 1.0f;
            // While a hero car exists, its health sets the tint instead of the hero's.
            if (HeroCar.Instance != null)
            {
                percentage = (float)HeroCar.Instance.Health.Value / HeroCar.Instance.Health.MaxValue;
            }
            else
            {
                percentage = (float)Gameplay.Instance.Hero.Health.Value / Gameplay.Instance.Hero.Health.MaxValue;
            }

            // Example: 3 of 10 health gives 0.3, above 0.25 but at most 0.5, so the resting
            // opacity is 0.25; 2 of 10 gives 0.2 and opacity 0.5; 6 of 10 gives 0.
            if (percentage <= RED_FLASH_CRITICAL_THRESHOLD)
            {
                redFlashBaseOpacity = 0.5f;
            }
            else if (percentage <= RED_FLASH_LOW_THRESHOLD)
            {
                redFlashBaseOpacity = 0.25f;
            }
            else
            {
                redFlashBaseOpacity = 0.0f;
            }
            
            RedFlashes.alpha = redFlashBaseOpacity;
            // Kills running flash fades that would pull alpha toward the old base. They have
            // their own id, so a running show or hide slide goes on.
            DOTween.Kill(RedFlashes, false);
        }

        private void FlashRed(float delay)
        {
            // Example: resting 0.25 flashes at 0.75; resting 0.5 flashes at 1.0, the highest
            // alpha, which the clamp also enforces.
            float opacity = Mathf.Clamp01(redFlashBaseOpacity + 0.5f);
            RedFlashes.alpha = opacity;

            var flash = DOTween.Sequence();
            // The RedFlashes id lets UpdateBaseRedFlash, which runs before every FlashRed call
            // here, kill a flash still fading without stopping the show or hide sequence.
            flash.SetId(RedFlashes);
            // Inserting at delay keeps the flash alpha for delay seconds, then fades back to the
            // resting opacity over RED_FLASH_FADE_TIME.
            flash.Insert(delay, RedFlashes.DOFade(redFlashBaseOpacity, RED_FLASH_FADE_TIME));
            flash.Play();
        }
        
        #endregion
		
		#region Titlebars
        
        /// <summary>
        /// Start gets the start sound and text; every other type is treated as a completion.
        /// </summary>
        public TitleBar PlayTitleBar(TitleBarType titleBarType)
        {
            if (titleBarType == TitleBarType.Start)
            {
                Audio.PostEvent("Quest_Start");
                return PlayTitleBar("UI.Quest_Quest", "UI.Quest_Start");
            }
            else
            {
                Audio.PostEvent("Quest_Complete");
                return PlayTitleBar("UI.Quest_Quest", "UI.Quest_Complete");
            }
        }

        public TitleBar PlayTitleBar(string textKey1, string textKey2)
        {
            // Passing false keeps the prefab's local layout values instead of its world position
            // under the HUD.
            TitleBar titleBar = Instantiate(TitleBarPrefab);
            titleBar.transform.SetParent(transform, false);
            titleBar.Show(textKey1, textKey2);
            return titleBar;
        }
        
        public TitleBarQuestFailed PlayTitleBarQuestFailed()
        {
            TitleBarQuestFailed titleBar = Instantiate(TitleBarQuestFailedPrefab);
            titleBar.transform.SetParent(transform, false);
            titleBar.Show("UI.Quest_Quest", "UI.Quest_Failed");
            return titleBar;
        }

        #endregion
		
		#region GoArrows

        public GoArrow PlayGoArrow(GoArrow.Direction direction)
        {
            // The sound plays for each real direction; None gets no sound, no instance and a null
            // return.
            if (direction != GoArrow.Direction.None)
            {
                Audio.PostEvent("Go_Arrow");
            }        	
            GoArrow goArrow = null;
            switch (direction)
            {
            case GoArrow.Direction.Up:
                goArrow = Instantiate(GoArrowUp);
                break;
            case GoArrow.Direction.Down:
                goArrow = Instantiate(GoArrowDown);
                break;
            case GoArrow.Direction.Left:
                goArrow = Instantiate(GoArrowLeft);
                break;
            case GoArrow.Direction.Right:
                goArrow = Instantiate(GoArrowRight);
                break;
            }

            if (goArrow != null)
            {
                goArrow.transform.SetParent(transform, false);
                goArrow.transform.localScale = Vector3.one;
            }
            // Null for None or for any direction not handled by the switch.
            return goArrow;
        }
        
        #endregion

        /// <summary>
        /// Describes one queued completion animation: which prefab to play and how many pieces,
        /// already wrapped into 1 to 4 when above 4.
        /// </summary>
        public struct CompletionAnimationInfo
        {
            public enum AnimationType
            {
                Heart,
                SuperBar
            }

            public AnimationType Type;
            public int Pieces;
        }
    }
}
