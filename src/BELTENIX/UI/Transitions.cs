using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    /// <summary>
    /// Full-screen fades and the cinematic black bars, on the screen-sized RectTransform in
    /// Global. The screen starts covered, so the first fade in reveals the game.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class Transitions : MonoBehaviour
    {
        public const float DEFAULT_FADE_TIME = 0.5f;

        public Image Fade;
        public RectTransform BarTop;
        public RectTransform BarBottom;

        public bool BlackBarsMoving { get; set; }

        void Awake()
        {
            Fade.color = Color.black;
        }

        public Tween FadeToColor()
        {
            return FadeToColor(DEFAULT_FADE_TIME);
        }

        public Tween FadeToColor(float duration)
        {
            return FadeToColor(duration, Color.black);
        }

        /// <summary>
        /// Covers the screen with the colour, from the current cover.
        /// </summary>
        public Tween FadeToColor(float duration, Color color)
        {
            DOTween.Kill(Fade);
            Fade.color = new Color(color.r, color.g, color.b, Fade.color.a);
            return Fade.DOFade(1f, duration);
        }

        public Tween FadeFromColor()
        {
            return FadeFromColor(DEFAULT_FADE_TIME);
        }

        public Tween FadeFromColor(float duration)
        {
            return FadeFromColor(duration, Color.black);
        }

        /// <summary>
        /// Uncovers the screen, starting fully covered by the colour.
        /// </summary>
        public Tween FadeFromColor(float duration, Color color)
        {
            DOTween.Kill(Fade);
            Fade.color = new Color(color.r, color.g, color.b, 1f);
            return Fade.DOFade(0f, duration);
        }

        /// <summary>
        /// Moves both bars to the given height, the top one down from the top edge and the bottom
        /// one up from the bottom edge.
        /// </summary>
        public Tween MoveBlackBars(float size, float duration, TweenCallback onDone = null)
        {
            BlackBarsMoving = true;
            var sequence = DOTween.Sequence()
                .Insert(0f, DOTween.To(() => BarTop.offsetMin, v => BarTop.offsetMin = v, new Vector2(0f, -size), duration))
                .Insert(0f, DOTween.To(() => BarBottom.offsetMax, v => BarBottom.offsetMax = v, new Vector2(0f, size), duration));
            sequence.OnComplete(() =>
            {
                BlackBarsMoving = false;
                if (onDone != null)
                    onDone();
            });
            return sequence;
        }
    }
}
