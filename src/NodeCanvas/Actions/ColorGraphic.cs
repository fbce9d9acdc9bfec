/*
 * Tweens the color of a UI Graphic from its current color to NewColor over Length seconds with the
 * chosen Ease, reading and writing the color through a getter and setter so the tween always acts
 * on the live Graphic; delay, play and completion are handled by the base DOTweenAction.
 */
using DG.Tweening;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - Comics/Advanced")]
    [Name("Color Graphic")]
    [Description("Play a color animation on the given graphic.")]
    public class ColorGraphic : DOTweenAction {
        public Graphic TargetGraphic;
        public Color NewColor;

        protected override string info {
            get { return "Color Graphic" + (TargetGraphic != null ? " - " + TargetGraphic.name : string.Empty); }
        }

        /// <summary>
        /// The getter is read when the tween starts playing, so any delay set on the base class
        /// passes before the starting color is taken.
        /// </summary>
        protected override Tween PrepareTween() {
            return 
                DOTween.To(
                        () => TargetGraphic.color, c => { TargetGraphic.color = c; }, NewColor, Length
                    )
                    .SetEase(Ease);
        }
    }
}
