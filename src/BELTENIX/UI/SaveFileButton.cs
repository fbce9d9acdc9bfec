/*
 * Drives one save slot button in the main menu. Its label shows either the new-save text or the
 * completion percentage of the profile at SaveIndex, and it is rebuilt whenever the save system or
 * the language changes. Select posts audio events for muted settings, disables every Button,
 * creates and saves a profile if the slot is empty, makes it current, then fades to black and
 * loads the Game scene. Delete only removes the slot after a confirmation popup returns.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class SaveFileButton : MonoBehaviour
    {
        public int SaveIndex;

        public Text DescriptionLabel;
        public Button DeleteButton;

        public ConfirmationInfo DeleteConfirmation;

        private void Awake ()
        {
            BELTENIX.Saves.SaveSystem.Instance.Changed += UpdateStatus;
            SmartLocalization.LanguageManager.Instance.OnChangeLanguage += Localize;

            UpdateStatus();
        }

        private void OnDestroy ()
        {
            BELTENIX.Saves.SaveSystem.Instance.Changed -= UpdateStatus;
            SmartLocalization.LanguageManager.Instance.OnChangeLanguage -= Localize;
        }

        /// <summary>
        /// The optional parameter lets this match the language-change event; the manager passed in
        /// is ignored.
        /// </summary>
        private void Localize (SmartLocalization.LanguageManager languageManager = null)
        {
            UpdateStatus();
        }

        private void UpdateStatus ()
        {
            // SaveIndex must be a valid index into SaveProfiles; a null entry marks an empty slot.
            var save = BELTENIX.Saves.SaveSystem.Instance.SaveProfiles[SaveIndex];

            if (save == null)
            {
                DescriptionLabel.text = Language.GetString("UI_MainMenu.SaveFileNew");
                DeleteButton.gameObject.SetActive(false);
            }
            else
            {
                var percentage = save.GetSavePercentCompletion();

                // For example, 42.34 becomes "42.3%"; the decimal separator follows the current
                // culture.
                DescriptionLabel.text = percentage.ToString("0.0") + "%";

                DeleteButton.gameObject.SetActive(true);
            }
        }

        public void Select()
        {
            Audio.PostEvent("Menu_Save_Select");

            if (!BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayMusic)
            {
                Audio.PostEvent("Game_Start_Mute_Music");
            }

            if (!BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlaySound)
            {
                Audio.PostEvent("Game_Start_Mute_Sound");
            }

            if (!BELTENIX.Saves.SaveSystem.Instance.GameSettings.PlayVoices)
            {
                Audio.PostEvent("Game_Start_Mute_Voices");
            }

            // Disabling every button in the scene blocks further clicks while the transition runs.
            var buttons = FindObjectsOfType<Button>();

            foreach (var button in buttons)
            {
                button.enabled = false;
            }

            // The profile is created and written before it becomes current, so the index never
            // points at an empty slot.
            if (BELTENIX.Saves.SaveSystem.Instance.SaveProfiles[SaveIndex] == null)
            {
                BELTENIX.Saves.SaveSystem.Instance.Create(SaveIndex, false);
                BELTENIX.Saves.SaveSystem.Instance.Save();
            }

            BELTENIX.Saves.SaveSystem.Instance.CurrentSaveProfileIndex = SaveIndex;

            StartGameplay();
        }

        public void Delete()
        {
            BeltenixGame.Instance.UIStack.Push("ConfirmationPopup", DeleteConfirm, false, DeleteConfirmation);
        }

        private void DeleteConfirm(object confirmationResult)
        {
            // Only a null result deletes the slot; any other value leaves it untouched.
            if (confirmationResult == null)
            {
                BELTENIX.Saves.SaveSystem.Instance.Delete(SaveIndex);
            }
        }

        private void StartGameplay ()
        {
            StartCoroutine(StartGameplayProcess());
        }

        private IEnumerator StartGameplayProcess ()
        {
            // The UI stack is cleared only after the fade finishes, so the menu disappears behind
            // the black screen.
            yield return BeltenixGame.Instance.Transitions.FadeToColor(1f, Color.black).WaitForCompletion();

            BeltenixGame.Instance.UIStack.Clear();

            // Additive loading keeps the current scene loaded alongside Game.
            yield return SceneManager.LoadSceneAsync("Game", LoadSceneMode.Additive);
        }
    }
}
