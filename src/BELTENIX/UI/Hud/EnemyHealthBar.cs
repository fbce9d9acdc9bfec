/*
 * Shows the last enemy hit: its portrait, its name, a health slider, and a white trailing fill
 * that marks the damage just dealt. After a while the panel fades out. UpdateTarget refreshes all
 * of these and restarts a reusable fade sequence. The bar is registered with PauseStack, so both
 * of its tweens freeze while the world is paused.
 */
using BELTENIX;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(CanvasGroup))]
    public class EnemyHealthBar : MonoBehaviour, IPausable
    {
        public Image Portrait;
        public LocalizeText NameLabel;
        public Slider HealthBar;
        public Image HealthBarWhiteFill;

        private CanvasGroup canvas;
        Sequence fadeOut;
        Sequence whiteFillFade;
        Enemy lastTarget;
        public float ShowDuration = 3;
        public float FadeDuration = 0.5f;
        public float WhiteFadeDuration = 0.5f;
        /// <summary>
        /// Subscribes to world pauses only.
        /// </summary>
        public PauseFlags PauseFlags { get { return PauseFlags.World; } }

        private void Awake()
        {
            PauseStack.Instance.AddPausable(this);
            this.canvas = GetComponent<CanvasGroup>();
            // Not auto-killed, so Restart can replay the same sequence on every hit.
            fadeOut = DOTween.Sequence().SetAutoKill(false);
            fadeOut.Append(canvas.DOFade(1, 0f));
            // The panel stays fully visible for ShowDuration seconds, then fades to zero over
            // FadeDuration.
            fadeOut.Insert(ShowDuration, canvas.DOFade(0, FadeDuration));
            // Jumping to the end makes the bar start hidden.
            fadeOut.Complete();
        }

        private void OnDestroy()
        {
            PauseStack.Instance.RemovePausable(this);
        }

        public void UpdateTarget(Enemy enemy, int damageDealt)
        {
            // Hits are ignored in free mode while the camera is not in gameplay mode.
            if (Gameplay.Instance.GameMode == GameMode.Free && Gameplay.Instance.CameraController.Mode != CameraMode.Gameplay) return;
            
            Portrait.sprite = enemy.EnemyInfo.Portrait;
            Portrait.material = enemy.EnemyInfo.ColorKeyedMaterial;
            Portrait.GetComponent<RectTransform>().pivot = enemy.EnemyInfo.PortraitPivot;
            Portrait.SetNativeSize();
            NameLabel.Key = enemy.EnemyInfo.NameKey.ToString();
            float fillAmount = (float)enemy.Health.Value / (float)enemy.Health.MaxValue;
            // Adds the damage back to get the bar as it was before the hit. For example, 6 of 10
            // health after 2 damage gives a fill of 0.6 and a pre-damage fill of 0.8.
            float preDamageFillAmount = (float)(enemy.Health.Value + damageDealt) / (float)enemy.Health.MaxValue;
            // Taking the max keeps earlier damage highlighted when hits on the same enemy land
            // before the white fill has shrunk.
            if (enemy == lastTarget && whiteFillFade.IsPlaying()) preDamageFillAmount = Mathf.Max(preDamageFillAmount, HealthBarWhiteFill.fillAmount);
            lastTarget = enemy;


            // The previous trail is killed first so two sequences never drive the same fill.
            if (whiteFillFade != null) whiteFillFade.Kill();
            // The white fill snaps opaque to the pre-damage amount and waits WhiteFadeDuration. It
            // then shrinks to the new fill over WhiteFadeDuration and finally turns transparent.
            whiteFillFade = DOTween.Sequence();
            whiteFillFade.Append(HealthBarWhiteFill.DOColor(Color.white, 0));
            whiteFillFade.Append(DOTween.To(() => HealthBarWhiteFill.fillAmount, f => HealthBarWhiteFill.fillAmount = f, preDamageFillAmount, 0));
            whiteFillFade.Insert(WhiteFadeDuration, DOTween.To(() => HealthBarWhiteFill.fillAmount, f => HealthBarWhiteFill.fillAmount = f, fillAmount, WhiteFadeDuration));
            whiteFillFade.Append(HealthBarWhiteFill.DOColor(new Color(1, 1, 1, 0), 0));
            whiteFillFade.Play();

            HealthBar.value = fillAmount;


            fadeOut.Restart();
        }

        public void OnPause()
        {
            fadeOut.Pause();
            if (whiteFillFade != null) whiteFillFade.Pause();
        }

        public void OnResume()
        {
            fadeOut.Play();
            if (whiteFillFade != null) whiteFillFade.Play();
        }

        public void Hide()
        {
            // Completing the sequence jumps to its faded end, hiding the bar at once.
            fadeOut.Complete();
        }
    }
}
