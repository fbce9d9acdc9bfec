using System;
using UnityEngine;

namespace BELTENIX.UI
{
    /// <summary>
    /// Contains all information required to display a confirmation popup.
    /// </summary>
    [Serializable]
    public class ConfirmationInfo
    {
        /// <summary>
        /// Title localization key.
        /// </summary>
        public string TitleKey;

        /// <summary>
        /// Message localization key.
        /// </summary>
        public string MessageKey;

        /// <summary>
        /// Yes label localization key.
        /// </summary>
        public string YesKey;

        /// <summary>
        /// No label localization key.
        /// </summary>
        public string NoKey;

        /// <summary>
        /// Which sound to play when Yes is clicked.
        /// </summary>
        public string YesSoundKey = "Menu_Button_Click";

        /// <summary>
        /// Which sound to play when No is clicked.
        /// </summary>
        public string NoSoundKey = "Menu_Button_Click";
    }

    /// <summary>
    /// A foreground UI popup that prompts the player with a confirmation message.
    /// </summary>
    public class ConfirmationPopup : UIOverlay
    {
        public LocalizeText Title;
        public LocalizeText Message;
        public LocalizeText YesLabel;
        public LocalizeText NoLabel;

        private string yesSoundKey;
        private string noSoundKey;

        protected override Action BackButtonAction
        {
            // The back button confirms, which plays the yes sound and pops with a non-null result.
            get { return this.Yes; }
        }

        public override void AssignUserData(object userData)
        {
            // Null or any other type leaves keys and sounds unchanged; the sound keys then stay
            // null if never assigned.
            var info = userData as ConfirmationInfo;
            if (info != null)
            {
                Title.Key = info.TitleKey;
                Message.Key = info.MessageKey;
                YesLabel.Key = info.YesKey;
                // The No label is optional, which allows popups with a single button.
                if (NoLabel != null)
                {
                    NoLabel.Key = info.NoKey;
                }
                this.yesSoundKey = info.YesSoundKey;
                this.noSoundKey = info.NoSoundKey;
            }
        }

        public override void OnShow()
        {
            base.OnShow();
            // Each show pushes one pause that OnHide resumes; the two must stay paired.
            PauseStack.Instance.Pause(PauseFlags.AllExceptAnimations);
        }

        public override void OnHide()
        {
            base.OnHide();
            PauseStack.Instance.Resume();
        }

        public void Yes()
        {
            Audio.PostEvent(this.yesSoundKey);
            // Yes pops with the popup itself as the result and No with null, so callers tell the
            // answer apart by checking for null.
            BeltenixGame.Instance.UIStack.Pop(this);
        }

        public void No()
        {
            Audio.PostEvent(this.noSoundKey);
            BeltenixGame.Instance.UIStack.Pop(null);
        }
    }
}
