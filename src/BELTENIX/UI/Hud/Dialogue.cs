/*
 * Shows one dialogue tree's lines at a time in a panel that fades in and out. Later trees wait in
 * a queue, and so do any lines they send before their turn. The front of dialogueTreeQueue is the
 * tree on screen: DialogueTreeStarted pushes trees onto the queue and DialogueTreeEnded pops them
 * off. Each Show pauses world and entities and each Hide resumes them. TryContinue hands control
 * back through the shown line's Continue callback.
 */
using BELTENIX;
using NodeCanvas.BehaviourTrees;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELTENIX.UI.Hud
{
    public class Dialogue : MonoBehaviour
    {
        public Image Face;
        public LocalizeText Speaker;
        public LocalizeText Text;

        public float DurationPerLetter = 0.07f;
        public float MinimumDuration = 1.0f;
        public float FadeTime = .3f;
        CanvasGroup canvasGroup;

        /// <summary>
        /// The front element is the tree currently displayed, and a count above zero means the
        /// panel is in use.
        /// </summary>
        Queue<BeltenixDialogueTree> dialogueTreeQueue = new Queue<BeltenixDialogueTree>();
        /// <summary>
        /// Holds lines from trees behind the front one until their tree reaches the front.
        /// </summary>
        Queue<DialogueInfo> dialogueInfoQueue = new Queue<DialogueInfo>();

        /// <summary>
        /// The line now on screen. It is null once continued, so repeated TryContinue calls do
        /// nothing until a new line arrives.
        /// </summary>
        DialogueInfo dialogueInfo;

        public bool IsActive()
        {
            return dialogueTreeQueue.Count > 0;
        }
        private void Awake()
        {
            this.canvasGroup = GetComponent<CanvasGroup>();
        }

        private void Start()
        {
            // Starts transparent and inactive so the first Show fades in from zero.
            this.canvasGroup.alpha = 0;
            gameObject.SetActive(false);
        }

        public void ProcessDialogueInfo(DialogueInfo info)
        {
            // Expects DialogueTreeStarted to have run first, since Peek reads the tree currently
            // displayed.
            if (dialogueTreeQueue.Peek() == info.DialogueTree)
            {
                this.UpdateInfo(info);
            }
            else
            {
                dialogueInfoQueue.Enqueue(info);
            }
        }

        private void UpdateInfo(DialogueInfo info)
        {
            // Grab name from key (Do a trim start for the "Char_Name_").
            Audio.PostEvent(info.NameKey.ToString().Substring("Char_Name_".Length) + "_Talk");

            dialogueInfo = info;
            Face.sprite = info.Portrait;
            Face.SetNativeSize();
            Speaker.Key = info.NameKey.ToString();
            Text.Key = info.TextKey;
        }

        public void DialogueTreeStarted(BeltenixDialogueTree dialogueTree)
        {
            dialogueTreeQueue.Enqueue(dialogueTree);
            // Only the first tree shows the panel, and later trees wait until earlier ones end.
            if (dialogueTreeQueue.Count == 1)
            {
                this.Show();
            }
        }

        public void DialogueTreeEnded()
        {
            // Hide runs before the next Show, so the pause taken for the ended tree is resumed
            // before a new one is pushed.
            Hide();
            dialogueTreeQueue.Dequeue();
            if (dialogueTreeQueue.Count > 0)
            {
                Show();
                // A tree that has not delivered its line yet gets it through ProcessDialogueInfo.
                if (dialogueInfoQueue.Count > 0 && dialogueInfoQueue.Peek().DialogueTree == dialogueTreeQueue.Peek())
                {
                    DialogueInfo nextDialogue = dialogueInfoQueue.Dequeue();
                    UpdateInfo(nextDialogue);
                }
            }
        }

        public void TryContinue()
        {
            if (dialogueInfo != null)
            {
                var shownInfo = dialogueInfo;
                // Cleared before invoking Continue, so a line the callback delivers straight back
                // through ProcessDialogueInfo is kept rather than wiped.
                dialogueInfo = null;
                shownInfo.Continue.Invoke();

                Audio.PostEvent("Conversation_Next");
            }
        }

        private void Show()
        {
            Audio.PostEvent("Conversation_Start");

            PauseStack.Instance.Pause(PauseFlags.World | PauseFlags.Entities);

            gameObject.SetActive(true);
            // Kills tweens tagged with this component, which cancels a running fade-out and its
            // deactivating OnComplete before fading in.
            DOTween.Kill(this);
            DOTween.To(() => this.canvasGroup.alpha, (float a) => this.canvasGroup.alpha = a, 1, FadeTime).SetId(this);
        }

        private void Hide()
        {
            Audio.PostEvent("Conversation_End");

            DOTween.Kill(this);
            // Tagged with this component so a later Show can cancel the fade and keep the panel
            // active.
            DOTween.To(() => this.canvasGroup.alpha, (float a) => this.canvasGroup.alpha = a, 0, FadeTime).SetId(this).OnComplete(() => gameObject.SetActive(false));

            PauseStack.Instance.Resume();
        }
    }
}
