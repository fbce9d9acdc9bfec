/*
 * Swaps the sprite on the required Image to match the hero's state: normal, hurt for
 * FaceHurtDuration seconds after a hit, or super while super mode runs. Awake subscribes to the
 * hero's health and super events and OnDestroy unsubscribes, so Gameplay.Instance.Hero must be
 * available at both points. Every change goes through SetFace.
 */
using BELTENIX.UI.Hud;
using UnityEngine;
using UnityEngine.UI;


namespace BELTENIX.UI.Hud {
    [RequireComponent(typeof(Image))]
    public class HeroFaceController : MonoBehaviour
    {
        /// <summary>
        /// Seconds the hurt face stays up before the coroutine chooses between the normal and super
        /// face.
        /// </summary>
        public float FaceHurtDuration = 0.666f;
        
        public Sprite FaceNormal;
        public Sprite FaceHurt;
        public Sprite FaceSuper;
        
        private Image image;
        private Coroutine hurt;

        #region System Messages

        private void Awake()
        {
            image = GetComponent<Image>();
            
            var hero = Gameplay.Instance.Hero;
            
            hero.Health.OnHurt += OnHeroHurt;
            
            hero.Super.OnStarted += OnHeroSuperStarted;
            hero.Super.OnEnded += OnHeroSuperEnded;
            
            SetFace(FaceNormal);
        }
        
        private void OnDestroy()
        {
            var hero = Gameplay.Instance.Hero;
            
            hero.Health.OnHurt -= OnHeroHurt;
            
            hero.Super.OnStarted -= OnHeroSuperStarted;
            hero.Super.OnEnded -= OnHeroSuperEnded;
        }

        #endregion

        #region Gameplay Messages

        private void OnHeroHurt(int damage)
        {
            // StartCoroutine cannot run on an inactive object, so hits taken while the HUD is
            // hidden leave the face as it is.
            if (gameObject.activeInHierarchy)
            {
                // A second hit restarts the hurt window rather than being cut short by the first.
                if (hurt != null) StopCoroutine(hurt);
                hurt = StartCoroutine(HeroHurt());
            }
        }

        private System.Collections.IEnumerator HeroHurt()
        {
            SetFace(FaceHurt);
            yield return new WaitForSeconds(FaceHurtDuration);
            // While super mode is active (started before or during the hurt window), the super face
            // comes back rather than the normal one.
            if (!Gameplay.Instance.Hero.Super.IsSuperModeActive)
            {
                SetFace(FaceNormal);
            }
            else
            {
                SetFace(FaceSuper);
            }
        }
        
        /// <summary>
        /// Also runs during a hurt window, replacing the hurt face early; the running hurt
        /// coroutine still sets the face again when it ends.
        /// </summary>
        private void OnHeroSuperStarted()
        {
            SetFace(FaceSuper);
        }
        
        private void OnHeroSuperEnded()
        {
            SetFace(FaceNormal);
        }

        #endregion

        private void SetFace(Sprite newFace)
        {
            image.sprite = newFace;
            // Resizes the RectTransform to the sprite's own pixel size, so faces of different
            // sizes are not stretched to the previous one.
            image.SetNativeSize();
        }
    }
}
