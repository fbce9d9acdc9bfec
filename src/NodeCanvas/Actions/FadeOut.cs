/*
 * Fade preset that runs from alpha 1 to 0 with a linear ease and, because DestroyOnDone is on by
 * default, destroys the CanvasGroup's object once the fade ends.
 */
using DG.Tweening;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - Comics")]
    [Name("Fade Out")]
    [Description("Play a fade-out animation on the given graphic.")]
    public class FadeOut : Fade {
        public FadeOut() {
            AlphaInitial = 1;
            AlphaTarget = 0;
            Ease = Ease.Linear;
            DestroyOnDone = true;
        }

        protected override string info {
            get { return $"Fade out to {AlphaTarget}" + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
        }
    }
}
