/*
 * Shows the active quest's countdown, read each frame from a TimeRemaining float on the quest
 * runtime's blackboard. Update fades the panel in while a non-negative value exists and out when
 * there is no quest or no such variable. It turns the label to the critical colour below a
 * threshold, and rewrites the text and plays a tick only when the whole-second count changes.
 */
using DG.Tweening;
using NodeCanvas;
using NodeCanvas.Variables;
using BELTENIX.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class HudTimer : MonoBehaviour
    {
        public float FadeTime = 0.5f;
        public float CriticalThreshold = 10.0f;
        public Color NormalColor = Color.white;
        public Color CriticalColor = Color.red;

        /// <summary>
        /// Anchored Y chosen each time the panel becomes visible: BottomY while the quest target
        /// inventory holds items, otherwise TopY.
        /// </summary>
        public float TopY = -125;
        public float BottomY = -175;
        
        private RectTransform rectTransform;
        private CanvasGroup canvas;
        private Text timerLabel;

        private Blackboard questRuntimeBlackboard;
        private bool visible;
        private bool critical;
        /// <summary>
        /// Last whole-second count shown; it starts at 0, so a first value that rounds to 0 writes
        /// no text and plays no tick.
        /// </summary>
        private int oldSecondsLeft;
        
        private void Awake ()
        {
            rectTransform = GetComponent<RectTransform>();
            canvas = GetComponent<CanvasGroup>();
            timerLabel = GetComponentInChildren<Text>();

            canvas.alpha = 0.0f;
            visible = false;
        }

        private void Show()
        {
            if (!visible)
            {
                var target = rectTransform.anchoredPosition;
                target.y = (Gameplay.Instance.QuestTargetInventory.ItemCount > 0) ? BottomY : TopY;
                rectTransform.anchoredPosition = target;
                visible = true;
                this.GetComponent<Animator>().Play("TimerStart");
                Sequence sequence = DOTween.Sequence();
                sequence.Append(canvas.DOFade(1.0f, FadeTime));
                sequence.Play();
            }
        }

        private void Hide()
        {
            if (visible)
            {
                visible = false;
                Sequence sequence = DOTween.Sequence();
                sequence.Append(canvas.DOFade(0.0f, FadeTime));
                sequence.Play();
            }
        }

        private void TrySetCritical(float timeRemaining)
        {
            // The critical flag records the current state, so each crossing of the threshold, in
            // either direction, acts once; a value equal to the threshold counts as normal.
            if (timeRemaining < CriticalThreshold && !critical)
            {
                Audio.PostEvent("Quest_Timer_Begins");
                critical = true;
                timerLabel.DOColor(CriticalColor, FadeTime);
            }
            else if (timeRemaining >= CriticalThreshold && critical)
            {
                critical = false;
                timerLabel.DOColor(NormalColor, FadeTime);
            }
        }
        
        private void Update () 
        {
            if (QuestController.ActiveQuest == null)
            {
                Hide();
                return;
            }

            // Read every frame: each quest runs on its own runtime object.
            questRuntimeBlackboard = QuestController.ActiveQuestRuntime.GetComponent<Blackboard>();
            VariableData timeRemaining = questRuntimeBlackboard.GetData("TimeRemaining", typeof(float), false);
            if (timeRemaining == null)
            {
                Hide();
                return;
            }

            float timeRemainingValue = (float)timeRemaining.objectValue;
            // A negative value leaves the panel as it is: it is neither shown, hidden nor updated.
            if (timeRemainingValue >= 0.0f)
            {
                Show();
                TrySetCritical(timeRemainingValue);
                
                // Rounds up, so 9.2 seconds shows 10, 0.4 shows 1, and the display reads 0 only at
                // exactly zero.
                int secondsLeft = Mathf.CeilToInt(timeRemainingValue);
                if (oldSecondsLeft != secondsLeft)
                {
                    timerLabel.text = GameUtil.FormatTimeString(secondsLeft);
                    Audio.PostEvent("Quest_Timer_Tick");
                    oldSecondsLeft = secondsLeft;
                }
            }
        }
    }
}
