/*
 * Drives a pause menu built on the options menu. Each of its four tabs pairs a content panel with
 * a selected marker. Showing the menu dims the HUD background, forces the item faders on, clears
 * the pause button notification and fills in the current quest line. Hiding it reverses the fade
 * and the faders. Quitting first goes through a confirmation popup.
 */
using DG.Tweening;
using BELTENIX.Quests;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
	public class PauseMenu : OptionsMenu
	{
		public const float BACKGROUND_ALPHA = 0.5f;
		public const float BACKGROUND_FADE_TIME = 0.25f;

		public enum Tab { KO, Items, Map, Options }

		public RectTransform KOTabContent, ItemsTabContent, MapTabContent, OptionsTabContent;
		public Image KOTabSelected, ItemsTabSelected, MapTabSelected, OptionsTabSelected;

		public Button CurrentQuestButton;
		public LocalizeText NoActiveQuestText;
		public LocalizeText QuestOneLinerText;
		public Image QuestIcon;

		public ConfirmationInfo QuitConfirmation;

		/// <summary>
		/// Serialized but hidden from the Inspector. Change it only through SelectedTab so the
		/// panels stay in step with it.
		/// </summary>
		[SerializeField, HideInInspector]
		private Tab selectedTab;
		protected Tab SelectedTab
		{
			get { return selectedTab; }
			set
			{
				selectedTab = value;

				// All eight objects are switched off first, so only the chosen tab's content and
				// marker end up active. A value outside the four cases leaves all of them hidden.
				KOTabContent.gameObject.SetActive(false);
				ItemsTabContent.gameObject.SetActive(false);
				MapTabContent.gameObject.SetActive(false);
				OptionsTabContent.gameObject.SetActive(false);

				KOTabSelected.gameObject.SetActive(false);
				ItemsTabSelected.gameObject.SetActive(false);
				MapTabSelected.gameObject.SetActive(false);
				OptionsTabSelected.gameObject.SetActive(false);

				switch (selectedTab)
				{
					case Tab.KO:
						Audio.PostEvent("Pause_Menu_KO");
						KOTabContent.gameObject.SetActive(true);
						KOTabSelected.gameObject.SetActive(true);
						break;
					case Tab.Items:
						Audio.PostEvent("Pause_Menu_Items");
						ItemsTabContent.gameObject.SetActive(true);
						ItemsTabSelected.gameObject.SetActive(true);
						break;
					case Tab.Map:
						Audio.PostEvent("Pause_Menu_World_Map");
						MapTabContent.gameObject.SetActive(true);
						MapTabSelected.gameObject.SetActive(true);
						break;
					case Tab.Options:
						Audio.PostEvent("Pause_Menu_Options");
						OptionsTabContent.gameObject.SetActive(true);
						OptionsTabSelected.gameObject.SetActive(true);
						break;
				}
			}
		}

		protected override void Awake()
		{
			base.Awake();
			// base.Awake runs first, then the Map tab is selected each time the component wakes.
			SetMapTab();
		}

		public void SetKOTab()
		{
			SelectedTab = Tab.KO;
		}

		public void SetItemsTab()
		{
			SelectedTab = Tab.Items;
		}

		public void SetMapTab()
		{
			SelectedTab = Tab.Map;
		}

		public void SetOptionsTab()
		{
			SelectedTab = Tab.Options;
		}

		public override void OnShow()
		{
			base.OnShow();

			Gameplay.Instance.Hud.Background.DOFade(BACKGROUND_ALPHA, BACKGROUND_FADE_TIME);
			// ForceResumeItemFaders in OnHide undoes this.
			Gameplay.Instance.Hud.ForceShowItemFaders();
			// Opening the menu is what the pause button's notification asks for.
			Gameplay.Instance.Hud.PauseButton.ClearNotification();

			bool questActive = QuestController.ActiveQuest != null;

			CurrentQuestButton.interactable = questActive;
			NoActiveQuestText.gameObject.SetActive(!questActive);
			QuestOneLinerText.gameObject.SetActive(questActive);
			QuestIcon.gameObject.SetActive(questActive);
			if (questActive)
			{
				// Falls back to a default localization key when the quest system gives no goal
				// one-liner.
				QuestOneLinerText.Key = Gameplay.Instance.Quests.GoalOneLinerKey != null ? Gameplay.Instance.Quests.GoalOneLinerKey : "Quest_Default_GoalOneLiner";
			}
		}

		public override void OnHide()
		{
			base.OnHide();

			Gameplay.Instance.Hud.ForceResumeItemFaders();
			Gameplay.Instance.Hud.Background.DOFade(0, BACKGROUND_FADE_TIME);
		}

		public void OpenComicSelectScreen()
		{
			BeltenixGame.Instance.UIStack.Push("ComicSelect", null);
		}

		public void OpenCheatsMenu()
		{
			BeltenixGame.Instance.UIStack.Push("CheatsMenu", null);
		}

		private void QuitResult(object confirmationResult)
		{
			// Only a null result goes on to quit. Any other result leaves the menu open.
			if (confirmationResult == null)
			{
				OptionsTabSelected.gameObject.SetActive(false);
				Audio.PostEvent("Pause_Menu_Quit");
				// The whole pause stack is cleared, not resumed once, before the menu closes and
				// navigation leaves for the main menu.
				PauseStack.Instance.Clear();
				Close();
				Gameplay.Instance.Navigator.Quit("MainMenu");
			}
		}

		public void Quit()
		{
			// QuitResult is the callback that receives the popup's result, and QuitConfirmation is
			// passed along as the popup's data.
			BeltenixGame.Instance.UIStack.Push("ConfirmationPopup", QuitResult, false, QuitConfirmation);
		}

		public void OnMapTouchDown()
		{
			Audio.PostEvent("World_Map_Move_Start");
		}

		public void OnMapTouchUp()
		{
			Audio.PostEvent("World_Map_Move_Stop");
		}

		public void OpenQuestAbortMenu()
		{
			// Both values are set before the QuestDetails screen is pushed, with QuestModeStart
			// false for an already active quest.
			QuestDetails.Quest = QuestController.ActiveQuest;
			QuestDetails.QuestModeStart = false;

			BeltenixGame.Instance.UIStack.Push("QuestDetails", null, false);
		}
	}
}
