/*
 * Keeps a canvas group visible and, once resumed, fades it out after ShowTime seconds. Show holds
 * it fully visible. A Show with forcePause set can only be released by Resume(true).
 */
using BELTENIX;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(CanvasGroup))]
    public class Fader : MonoBehaviour
    {
        protected Sequence fadeOut;
        private CanvasGroup canvas;
        public float ShowTime = 5;
        public float FadeTime = 0.5f;
        /// <summary>
        /// Set by Show(true). While it is set, a Resume without forceUnpause is ignored and the
        /// element stays shown.
        /// </summary>
        private bool forcePaused = false;

        protected virtual void Awake()
        {
            this.canvas = GetComponent<CanvasGroup>();
            fadeOut = DOTween.Sequence().SetAutoKill(false);
            // The fade starts ShowTime seconds into the sequence. The sequence is not auto-killed,
            // so Restart can replay it.
            fadeOut.Insert(ShowTime, canvas.DOFade(0, FadeTime));
            fadeOut.Pause();
        }

        public void Show(bool forcePause = false)
        {
            canvas.alpha = 1;
            fadeOut.Pause();
            forcePaused = forcePause;
        }

        public void Resume(bool forceUnpause = false)
        {
            if (!forcePaused || forceUnpause)
            {
                forcePaused = false;
                canvas.alpha = 1;
                fadeOut.Restart();
            }
        }
    }
}
