/*
 * Shows the super-mode button only while the hero's super is full and super mode is not yet
 * active. While it is shown, it flashes by cycling its sprites every Hud.SUPER_FLASH_INTERVAL
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Image))]
    public class SuperModeButton : MonoBehaviour
    {
        public Sprite[] SuperButtonSprites;

        private Image superButtonImage;

        private float swapTimer;
        private int nextSpriteIndex;

        void Awake ()
        {
            superButtonImage = GetComponent<Image>();
            // The subscription outlives deactivation, so a hidden button can still turn itself
            // back on when the fill changes.
            Gameplay.Instance.Hero.Super.OnFillChanged += UpdateState;
            UpdateState();
        }
        
        void OnDestroy()
        {
            Gameplay.Instance.Hero.Super.OnFillChanged -= UpdateState;
        }

        void Update()
        {
            swapTimer += Time.deltaTime;
            
            if (swapTimer > Hud.SUPER_FLASH_INTERVAL)
            {
                swapTimer = 0;
                // The index wraps so the flash cycles through every sprite in turn.
                nextSpriteIndex = (nextSpriteIndex + 1) % SuperButtonSprites.Length;
            }

            superButtonImage.sprite = SuperButtonSprites[nextSpriteIndex];
        }

        private void UpdateState ()
        {
            Hero hero = Gameplay.Instance.Hero;
            
            bool enableSuperButton = hero.Super.IsFull() && !hero.Super.IsSuperModeActive;
            
            gameObject.SetActive(enableSuperButton);
            
            if (!enableSuperButton)
            {
                // A hidden button is reset to the first sprite, so it does not reappear mid-flash.
                superButtonImage.sprite = SuperButtonSprites[0];
            }
        }
    }
}
