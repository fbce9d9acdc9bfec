/*
 * Shows a HUD button only while the hero's super mode runs and the merged inventory holds the
 * super tank item plus at least one of the two super move items. Awake subscribes to super start,
 * super end and hero death, then hides the object; OnDestroy removes the same three handlers.
 * Super end and death both hide the button, while a start re-checks the inventory before showing
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(Button))]
    [RequireComponent(typeof(Image))]
    public class SuperMoveButton : MonoBehaviour
    {
        [ItemID(typeof(BELTENIX.Items.Item))]
        public UnityGuid SuperMoveItemID;

        [ItemID(typeof(BELTENIX.Items.Item))]
        public UnityGuid SuperMoveMk2ItemID;

        public Image Icon;
        public Sprite SuperMoveIcon;
        public Sprite SuperMoveMk2Icon;

        /// <summary>
        /// Subscribing here keeps the handlers attached after Disable deactivates the object, which
        /// is what lets SuperModeStarted reactivate it later.
        /// </summary>
        private void Awake()
        {
            Gameplay.Instance.Hero.Super.OnStarted += SuperModeStarted;
            Gameplay.Instance.Hero.Super.OnEnded += SuperModeEnded;
            Gameplay.Instance.Hero.Killed += SuperModeEnded;
            Disable();
        }

        private void OnDestroy()
        {
            Gameplay.Instance.Hero.Super.OnStarted -= SuperModeStarted;
            Gameplay.Instance.Hero.Super.OnEnded -= SuperModeEnded;
            Gameplay.Instance.Hero.Killed -= SuperModeEnded;
        }

        private void SuperModeStarted()
        {
            TryEnable();
        }

        private void SuperModeEnded()
        {
            Disable();
        }

        private void TryEnable()
        {
            // When the tank or both move items are missing, nothing changes and the button keeps
            // its current state.
            if (Gameplay.Instance.MergedInventory[Gameplay.Instance.Hero.Super.SuperTankItemID] > 0)
            {
                if (Gameplay.Instance.MergedInventory[SuperMoveItemID] > 0 || Gameplay.Instance.MergedInventory[SuperMoveMk2ItemID] > 0)
                {
                    gameObject.SetActive(true);

                    // Owning both items picks Mk2.
                    if (Gameplay.Instance.MergedInventory[SuperMoveMk2ItemID] > 0)
                    {
                        Icon.sprite = SuperMoveMk2Icon;
                        Icon.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
                    }
                    else
                    {
                        Icon.sprite = SuperMoveIcon;
                        Icon.transform.localScale = Vector3.one;
                    }

                    // Runs after the sprite swap so the rect takes the chosen sprite's size;
                    // localScale then applies on top of that size.
                    Icon.SetNativeSize();
                }
            }
        }

        private void Disable()
        {
            gameObject.SetActive(false);
        }
    }
}
