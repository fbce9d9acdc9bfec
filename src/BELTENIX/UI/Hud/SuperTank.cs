/*
 * Drives one slider-based super tank in the HUD. SetFill clamps the given amount into one tank's
 * worth, shows it and returns what was kept. The bar uses that return value to spread the total
 * across its tanks. The tank also listens to the hero's super: on OnReady its fill sprite starts
 * flashing every Hud.SUPER_FLASH_INTERVAL seconds, and on OnEnded it stops and returns to the
 * first sprite.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class SuperTank : MonoBehaviour
    {
        public float FillAmount { get; private set; }

        public Sprite[] SuperTankSprites;
        
        private Slider slider;
        private Image fill;
        
        /// <summary>
        /// The Super instance is cached so OnDestroy unsubscribes from the same object it
        /// subscribed to in Awake.
        /// </summary>
        private Super heroSuper;
        private bool isSwapping;
        private float swapTimer;
        private int nextSpriteIndex;

        void Awake()
        {
            slider = GetComponent<Slider>();
            fill = slider.fillRect.GetComponent<Image>();
            heroSuper = Gameplay.Instance.Hero.Super;
            
            heroSuper.OnReady += SuperModeReady;
            heroSuper.OnEnded += SuperModeEnded;
            
        }
        
        void OnDestroy()
        {
            heroSuper.OnReady -= SuperModeReady;
            heroSuper.OnEnded -= SuperModeEnded;
        }
        
        void Update()
        {
            if (isSwapping)
            {
                swapTimer += Time.deltaTime;
                if (swapTimer > Hud.SUPER_FLASH_INTERVAL)
                {
                    swapTimer = 0f;
                    nextSpriteIndex = (nextSpriteIndex+1) % SuperTankSprites.Length;
                }

                fill.sprite = SuperTankSprites[nextSpriteIndex];
            }

        }
        
        private void SuperModeReady ()
        {
            isSwapping = true;
        }

        private void SuperModeEnded ()
        {
            isSwapping = false;
            // The fill is reset to the first sprite so an ended super mode never leaves a flash
            // frame showing.
            fill.sprite = SuperTankSprites[0];
        }
        
        /// <summary>
        /// Examples: 1.4 stores and returns 1, -0.2 stores and returns 0, and 0.4 stays 0.4.
        /// </summary>
        public float SetFill(float amount)
        {
            FillAmount = Mathf.Clamp01(amount);
            
            slider.value = FillAmount;

            return FillAmount;
        }
    }
}
