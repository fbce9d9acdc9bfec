/*
 * Tweens the cinematic top and bottom black bars so the open band between them is Height tall and
 * centred on the Center transform. Bar sizes never shrink below the letterbox needed for a 16:9
 * view. The Transitions.BlackBarsMoving flag is set before the tween and cleared when it
 * completes.
 */
using DG.Tweening;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.Serialization;

namespace NodeCanvas.Actions
{
    [Category("BELTENIX - Comics")]
    [Description("Moves the cinematic black bars to focus on a particular position.")]
    [Name("Move Black Bars")]
    public class MoveBlackBars : DOTweenAction
    {
        [FormerlySerializedAs("Target")]
        public Transform Center;

        public BBFloat Height = 100f;

        private static DG.Tweening.Core.TweenCallback rb;

        public MoveBlackBars()
        {
            // OutSine is the default ease for new instances. The inherited Ease field can override
            // it per node.
            Ease = Ease.OutSine;
        }

        protected override string info
        {
            get { return "Move Black Bars" + (Center != null ? " - " + Center.name : string.Empty); }
        }

        protected override Tween PrepareTween()
        {
            // The start sound is posted every time a tween is prepared, before any bar is
            // measured.
            Audio.PostEvent("Comic_Sequence_Start");

            var rootRect = BELTENIX.BeltenixGame.Instance.Transitions.GetComponent<RectTransform>();
            // The visible height is taken as a 16:9 slice of the root width, so a width of 1920
            // gives 1080.
            var screenHeight = rootRect.rect.width * 9f / 16f;
            var blackBarTop = BELTENIX.BeltenixGame.Instance.Transitions.BarTop;
            var blackBarBottom = BELTENIX.BeltenixGame.Instance.Transitions.BarBottom;
            Vector3 center;

            if (Center == null)
            {
                Debug.LogError("Black bars center is null.");
                // After logging, the bars fall back to focusing on the middle of the root rect.
                center = rootRect.rect.center;
            }
            else
            {
                center = BELTENIX.SceneUtil.PositionInSpace(Center, rootRect);
            }

            // This is half of the root height that exceeds the 16:9 height, floored at zero. A
            // 1920 × 1440 root gives (1440 - 1080) / 2 = 180.
            var minBarH = Mathf.Max(0f, (rootRect.rect.height - screenHeight) / 2f);
            var topBarLocal = (Vector2)rootRect.InverseTransformPoint(blackBarTop.position);
            var bottomBarLocal = (Vector2)rootRect.InverseTransformPoint(blackBarBottom.position);
            // Both bar positions and the center are in the root rect's local space. With the top
            // bar at y 500, the center at 100 and Height 100, newTop is 500 - 100 - 50 = 350,
            // unless minBarH is larger.
            var newTop = Mathf.Max(topBarLocal.y - center.y - Height.value / 2, minBarH);
            var newBottom = Mathf.Max(center.y - bottomBarLocal.y - Height.value / 2, minBarH);

            BELTENIX.BeltenixGame.Instance.Transitions.BlackBarsMoving = true;

            // The top bar's lower-edge offset goes to -newTop and the bottom bar's upper-edge
            // offset goes to +newBottom. Both tweens are inserted at time 0, so they run together
            // over Length.
            var tween = DOTween.Sequence().Insert(0f,
                DOTween.To(() => blackBarTop.offsetMin, v => blackBarTop.offsetMin = v, new Vector2(0f, -newTop), Length).SetEase(Ease));
            
            tween.Insert(0f, DOTween.To(() => blackBarBottom.offsetMax, v => blackBarBottom.offsetMax = v, new Vector2(0f, newBottom), Length).SetEase(Ease));
            tween.OnComplete(() => BELTENIX.BeltenixGame.Instance.Transitions.BlackBarsMoving = false);
            return tween;
        }
    }
}
