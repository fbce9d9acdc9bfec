/*
 * Connects a UI button to a consumable item. Pressing it uses the item on the gameplay hero, and
 * when the use succeeds it plays a clip on a child Animator.
 */
using BELTENIX;
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELTENIX.UI.Hud
{
    public class ConsumableButton : MonoBehaviour
    {
        public Consumable Consumable;
        public AnimationClip UseAnimation;
        public bool DisableWhenDriving;
        private Animator animator;

        private void Awake()
        {
            this.animator = GetComponentInChildren<Animator>();
        }

        public void Consume()
        {
            // When DisableWhenDriving is set, the press does nothing in driving mode and the item
            // is not touched.
            if (DisableWhenDriving && Gameplay.Instance.GameMode == GameMode.Driving) return;
            bool didActuallyUseIt = Consumable.Use(Gameplay.Instance.Hero);
            if (didActuallyUseIt && animator != null && UseAnimation != null)
            {
                // Animator.Play looks up a state by name, so the Animator needs a state named
                // after the clip.
                animator.Play(UseAnimation.name);
            }
        }
    }
}
