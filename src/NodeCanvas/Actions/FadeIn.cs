/*
 * Fade preset that starts at alpha 0 and linearly reaches 1, leaving the object active afterwards;
 * the values are only constructor defaults, so they can still be changed per node.
 */
using DG.Tweening;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - Comics")]
    [Name("Fade In")]
    [Description("Play a fade-in animation on the given graphic.")]
    public class FadeIn : Fade {
        public FadeIn() {
            AlphaInitial = 0;
            AlphaTarget = 1;
            Ease = Ease.Linear;
        }

        protected override string info {
            get { return $"Fade in to {AlphaTarget}" + (CanvasGroup != null ? " - " + CanvasGroup.name : string.Empty); }
        }
    }
}
