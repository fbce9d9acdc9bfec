/*
 * Plays a comic overlay that can end in a door transition into another room. While the comic is on
 * the UI stack, the HUD is swapped for a skip button. Skip asks for confirmation and, on a null
 * result, runs the same ending as FadeToEnd. That ending runs on BeltenixGame: it fades to a
 * color, closes the comic, waits for it to be destroyed, then either exits through NextDoorNode or
 * resumes gameplay audio, and fades back in. OnComicScenePreload lets the next room load before
 * the ending, so no loading screen is needed then.
 */
using System.Collections;
using DG.Tweening;
using BELTENIX.Saves;
using BELTENIX.UI.Hud;
using UnityEngine;

namespace BELTENIX.UI.Comics
{
    public class Comic : UIOverlay
    {
        public InfoTextFader SubtitleTextFader;

        private bool    preloadedNextScene;
        private bool    ranSceneExit;
        private DoorNode nextDoorNode;

        /// <summary>
        /// Titles, button texts and sound keys passed as user data to the ConfirmationPopup that
        /// Skip pushes.
        /// </summary>
        private ConfirmationInfo SkipConfirmation = new ConfirmationInfo()
        {
            TitleKey   = "UI.Skip",
            MessageKey = "UI.AreYouSure",
            NoKey      = "UI.Skip",
            YesKey     = "UI.Cancel",
            NoSoundKey = "Comic_Skip_Confirm",
            YesSoundKey="Comic_Skip_Cancel",
        };

        public DoorNode NextDoorNode
        {
            get
            {
                return nextDoorNode;
            }
        }

        /// <summary>
        /// The back button goes through Skip, so it asks for confirmation instead of closing at
        /// once.
        /// </summary>
        protected override System.Action BackButtonAction
        {
            get
            {
                return Skip;
            }
        }

        protected override void Awake()
        {
            // Added before base.Awake runs, so the preload list already holds the popup that Skip
            // pushes.
            PreloadScenes.Add("ConfirmationPopup");
            base.Awake();

            var fsmOwner = GetComponent<NodeCanvas.StateMachines.FSMOwner>();
            if(fsmOwner != null)
            {
                // The state machine starts when the overlay is enabled and pauses, rather than
                // stops, when it is disabled.
                fsmOwner.onEnable  = NodeCanvas.GraphOwner.EnableAction.StartBehaviour;
                fsmOwner.onDisable = NodeCanvas.GraphOwner.DisableAction.PauseBehaviour;
            }

            var animationTriggerHandler = GetComponent<AnimationTriggerHandler>();
            if(animationTriggerHandler != null)
            {
                animationTriggerHandler.OnPostSoundEvent += new AnimationTriggerHandler.AnimationTriggerDelegate(Comic_OnPostSoundEvent);
            }
        }

        void Comic_OnPostSoundEvent(string key)
        {
            Audio.PostEvent(key);
        }

        public void ShowSubtitle(string textKey)
        {
            if(SubtitleTextFader != null)
            {
                // Subtitles appear unless the language is English with voices on: code "en" with
                // PlayVoices true leaves the text unchanged, while any other code, or voices off,
                // shows the localized string.
                if(SaveSystem.Instance.GameSettings.LanguageCode != "en" || !SaveSystem.Instance.GameSettings.PlayVoices)
                {
                    SubtitleTextFader.UpdateString(Language.GetString(textKey));
                }
            }
        }

        public override void OnPushed()
        {
            // The skip button exists only while the comic is on the UI stack; OnPopped hides it
            // again.
            Gameplay.Instance.Hud.ShowSkipButton(this);
            base.OnPushed();
        }

        public override void OnPopped()
        {
            Gameplay.Instance.Hud.HideSkipButton();
            base.OnPopped();
        }

        public override void OnShow()
        {
            base.OnShow();
            // The HUD stays hidden while the comic shows and returns in OnHide.
            Gameplay.Instance.Hud.Hide();
        }

        public override void OnHide()
        {
            base.OnHide();
            Gameplay.Instance.Hud.Show();
        }

        void Update()
        {
            // Pressing K closes the comic at once and skips the fade, the door exit and the audio
            // resume in FadeToEndProcess.
            if(Input.GetKeyDown(KeyCode.K))
            {
                Close();
            }
        }

        public override void AssignUserData(object userData)
        {
            // A null or non-DoorNode value leaves NextDoorNode null, so the ending resumes
            // gameplay audio instead of exiting through a door.
            nextDoorNode = userData as DoorNode;
        }

        public override void Close()
        {
            base.Close();
            HideComplete();
        }

        public void ShowBlackBars()
        {
            const float ratioWidth  = 16f;
            const float ratioHeight = 9f;

            var parentRectTransform = BeltenixGame.Instance.Transitions.GetComponent<RectTransform>();

            // The bar height letterboxes the parent to 16:9. For example, with 1920×1440:
            // 1920·9/16 = 1080, and (1440−1080)/2 = 180 per bar. Any parent wider than 16:9 gives
            // a negative value, which is clamped to 0.
            float blackBars = Mathf.Max(0f, (parentRectTransform.rect.height-(parentRectTransform.rect.width*ratioHeight/ratioWidth))/2f);

            BeltenixGame.Instance.Transitions.MoveBlackBars(blackBars, 1f);
        }

        public void FadeToEnd()
        {
            FadeToEndCustom(1f, 1f);
        }

        public void FadeToEndCustom(float fadeOutTime, float fadeInTime)
        {
            // Runs on BeltenixGame, not on this overlay, because the process has to outlive it and
            // keeps going after the comic is destroyed.
            BeltenixGame.Instance.StartCoroutine(FadeToEndProcess(fadeOutTime, fadeInTime));
        }

        IEnumerator FadeToEndProcess(float fadeOutTime, float fadeInTime)
        {
            // The screen is fully covered before the bars retract and the comic closes, so neither
            // change is visible.
            yield return BeltenixGame.Instance.Transitions.FadeToColor(fadeOutTime).WaitForCompletion();
            BeltenixGame.Instance.Transitions.MoveBlackBars(0f, 1f);

            Close();

            // A destroyed Unity object compares as false, so this loop waits until the comic is
            // really gone before the room loads or audio resumes.
            while(this)
            {
                yield return null;
            }

            if(NextDoorNode != null)
            {
                // The loading screen is shown only when OnComicScenePreload has not already loaded
                // the room.
                yield return OnComicSceneExitDoor(!preloadedNextScene);
            }
            else
            {
                Audio.ResumeGameplayAudio();
            }
            yield return BeltenixGame.Instance.Transitions.FadeFromColor(fadeInTime).WaitForCompletion();
        }

        public void OnComicSceneUnload()
        {
            if(NextDoorNode != null)
            {
                Gameplay.Instance.Navigator.UnloadRoomAndAudio();
            }
        }


        public void OnComicScenePreload()
        {
            if(NextDoorNode != null)
            {
                Gameplay.Instance.Navigator.Preload(NextDoorNode.Room);
                preloadedNextScene = true;
            }
        }

        public YieldInstruction OnComicSceneExitDoor(bool showLoading = false)
        {
            YieldInstruction loadScreen = null;
            // ranSceneExit makes the exit run at most once, whether it is called here or from
            // outside. A repeat call returns null, which a coroutine treats as a one-frame wait.
            if(NextDoorNode != null && !ranSceneExit)
            {
                loadScreen = Gameplay.Instance.Navigator.ExitDoor(Gameplay.Instance.Hero, NextDoorNode, showLoading);
            }
            ranSceneExit = true;
            return loadScreen;
        }


        public void Skip()
        {
            Audio.PostEvent("Comic_Skip");
            BeltenixGame.Instance.UIStack.Push("ConfirmationPopup", SkipResult, false, SkipConfirmation);
        }

        private void SkipResult(object confirmationResult)
        {
            // Only a null confirmation result starts the skip. It uses a 0.3 s fade-out instead of
            // the 1 s in FadeToEnd.
            if(confirmationResult == null)
            {
                FadeToEndCustom(0.3f, 1f);
            }
        }
    }
}
