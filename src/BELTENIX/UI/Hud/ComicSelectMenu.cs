/*
 * Opens a comic by pushing its key as a UI scene; the callback given with the push resumes
 * gameplay audio and posts the pause-menu-open sound.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class ComicSelectMenu : UIOverlay
    {
        public void PlayComic(string comicKey)
        {
            if (string.IsNullOrEmpty(comicKey))
                Debug.LogWarning("Invalid comic key.");
            else
                BeltenixGame.Instance.UIStack.Push(comicKey, o => ResumeGameplayMusic(), true, null);
        }

        private void ResumeGameplayMusic()
        {
            Audio.ResumeGameplayAudio();
            Audio.PostEvent("Pause_Menu_Open");
        }
    }
}
