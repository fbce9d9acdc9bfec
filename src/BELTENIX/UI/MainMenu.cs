/*
 * Main menu overlay. Awake posts the game start audio event, then a mute event for each sound
 * setting that is off, and moves the button group down by ButtonsOffsetYOnHide. The save select
 * and extras buttons tween the group down and make it non-interactable, then push their screen
 * with RaiseButtonsInternal as its callback. That callback tweens the group back up and re-enables
 * it. The back button opens a quit confirmation, and the game quits only when that popup returns
 * null.
 */
using UnityEngine;
using DG.Tweening;
using System;
using BELTENIX.Saves;
using BELTENIX.GameCenter;


namespace BELTENIX.UI
{
	public class MainMenu : UIOverlay 
	{
		// Config
		public ConfirmationInfo QuitConfirmation;

		// Object references
		public CanvasGroup ButtonsAnchor;
		public float ButtonsOffsetYOnHide = 200;

		// Quit when the player presses the back button
		protected override Action BackButtonAction
		{
			get 
			{
				return Quit;
			}
		}
		
		public float MoveDuration = 0.333f;                  // Set in the editor

		protected override void Awake()
		{
			base.Awake();

			Audio.PostEvent ("Game_Start");
			if (!SaveSystem.Instance.GameSettings.PlayMusic) {
				Audio.PostEvent ("Game_Start_Mute_Music");
			}
			if (!SaveSystem.Instance.GameSettings.PlaySound) {
				Audio.PostEvent ("Game_Start_Mute_Sound");
			}
			if (!SaveSystem.Instance.GameSettings.PlayVoices) {
				Audio.PostEvent ("Game_Start_Mute_Voices");
			}

            //Move the buttons just out of screen if we're hidden
            ButtonsAnchor.transform.localPosition -= new Vector3(0f, ButtonsOffsetYOnHide, 0f);
        }

        public override void OnHide()
        {
            base.OnHide();
            HideComplete();
        }

        protected override void PushDeviceBackButton()
        {
            // The stack is cleared first, so the base push adds this menu's entry to an empty
            // stack.
            BeltenixGame.Instance.ClearDeviceBackButtonStack();
            base.PushDeviceBackButton();
        }

        #region Main Menu Button Callbacks
        public void ShowSaveFiles()
		{
			LowerButtonsInternal();
			UpsightIntegration.ShowPlacement("game_play");
			BeltenixGame.Instance.UIStack.Push("SaveSelect", RaiseButtonsInternal, false, null);
		}

		// Callback for "Extras" button
		public void OpenMainMenuExtras()
		{
			LowerButtonsInternal();
			BeltenixGame.Instance.UIStack.Push("MainMenuExtras", RaiseButtonsInternal, false, null);
		}
		#endregion
		
		public void RaiseButtons()
		{
			RaiseButtonsInternal(null);
		}

		#region Buttons Offscreen and Onscreen handlers
		// Hide/Show the main menu buttons with these actions
		private void LowerButtonsInternal()
		{
			// Disabled at once, before the tween starts, so presses made while the buttons move
			// are ignored.
			ButtonsAnchor.interactable = false;
			
			// The target is taken from the position at call time: from y 0 with offset 200 the
			// group ends at -200, and RaiseButtonsInternal adds the 200 back, so every lower has
			// to be paired with one raise.
			ButtonsAnchor.transform.DOLocalMoveY(ButtonsAnchor.transform.localPosition.y - ButtonsOffsetYOnHide, MoveDuration, false)
				.SetEase(Ease.InOutBack);
		}
		
		// Bring the main menu buttons back onscreen
		private void RaiseButtonsInternal(object o)
		{
			// The object argument is ignored; it only matches the callback that UIStack.Push
			// takes. Interaction returns only once the tween completes.
			ButtonsAnchor.transform.DOLocalMoveY(ButtonsAnchor.transform.localPosition.y + ButtonsOffsetYOnHide, MoveDuration, false)
				.SetEase(Ease.InOutBack)
					.OnComplete(()=>ButtonsAnchor.interactable = true);
		}
		
		// Makes the main menu buttons interactable again
		private void ButtonLoweringComplete()
		{
			ButtonsAnchor.interactable = true;
		}
		#endregion

		#region Quit functionality
		private void Quit()
		{
			Audio.PostEvent("Main_Menu_Quit");

			BeltenixGame.Instance.UIStack.Push("ConfirmationPopup", QuitResult, false, QuitConfirmation);
		}

		private void QuitResult(object confirmationResult)
		{
			// Sadness, but honesty
			if(confirmationResult == null)
			{
				Application.Quit();
			}
		}
		#endregion
	}

}
