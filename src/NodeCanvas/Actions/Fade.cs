/*
 * Fades a CanvasGroup's alpha toward AlphaTarget inside the base DOTweenAction sequence. Preparing
 * the tween turns the group's object on and, unless told to keep the current alpha, sets the
 * starting alpha at once. When the sequence ends, the object is destroyed or, for a fade to zero,
 * turned off.
 */
using NodeCanvas.Framework;
using DG.Tweening;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - Comics/Advanced")]
    [Name("Fade")]
    [Description("Play a fade animation on the given graphic.")]
    public class Fade : DOTweenAction {
        public CanvasGroup CanvasGroup;
        public BBFloat AlphaInitial;
        public BBFloat AlphaTarget;
        public bool UseCurrentForInitial;

        protected override string info {
            get { return $"Fade to {AlphaTarget}" + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
        }

        /// <summary>
        /// PrepareTween runs in OnExecute before any delay, so the object is shown at AlphaInitial
        /// throughout the delay, not only once the fade starts.
        /// </summary>
        protected override Tween PrepareTween() {
            CanvasGroup.gameObject.SetActive(true);

            if (!UseCurrentForInitial) {
                CanvasGroup.alpha = AlphaInitial;
            }

            return 
                DOTween.To(
                        () => CanvasGroup.alpha, a => { CanvasGroup.alpha = a; }, AlphaTarget, Length
                    )
                    .SetEase(Ease);
        }

        /// <summary>
        /// The action is ended first and the object is cleaned up after; with AlphaTarget 0 and
        /// DestroyOnDone off, the faded group is turned off instead of being left invisible.
        /// </summary>
        protected override void OnSequenceDone() {
            base.OnSequenceDone();

            if (DestroyOnDone) {
                Destroy(CanvasGroup.gameObject);
            }
            else if (AlphaTarget <= 0) {
                CanvasGroup.gameObject.SetActive(false);
            }
        }
    }
}
