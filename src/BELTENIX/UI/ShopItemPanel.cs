/*
 * Shows one shop transaction and lets the hero buy it. Assigning Transaction fills the for-sale
 * panel from the first reward item that has UI info and fills the cost panels in order, then
 * zeroes any that are left over. Every frame the buy button is enabled or disabled from CanBuy,
 * and BuyItem checks again before spending from the hero's inventory.
 */
using BELTENIX.Items;
using BELTENIX.UI.Hud;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class ShopItemPanel : MonoBehaviour
    {
        public ItemPanel ItemForSalePanel;
        public ItemPanel[] ItemCostPanels;
        public Button BuyButton;

        private Transaction transaction;
        public Transaction Transaction
        {
            get
            {
                return transaction;
            }
            set
            {
                // The setter reads the transaction right away, so it expects a non-null value;
                // CanBuy's null check covers frames before the first assignment.
                transaction = value;

                // Update item for sale panel:
                foreach (KeyValuePair<ItemData, int> kvp in transaction.Rewards.Items)
                {
                    // Only the first reward with a UIInfo is shown, always with a displayed amount
                    // of 1, whatever the reward quantity.
                    UIInfo uiInfo = kvp.Key.GameObject.GetComponent<UIInfo>();

                    if (uiInfo != null && ItemForSalePanel != null)
                    {
                        ItemForSalePanel.ItemUIInfo = uiInfo;
                        ItemForSalePanel.UpdateDisplay(1);
                        ItemForSalePanel.UpdateInfoPanel();

                        break;
                    }
                }

                // Update cost panels:
                int costPanelIdx = 0;

                // Costs without a UIInfo are skipped and use no panel, and costs beyond the panel
                // count are dropped; with three panels and costs A, B (no UIInfo) and C, panels 0
                // and 1 show A and C and panel 2 is cleared.
                foreach (ItemData item in transaction.Costs.Items.Select(kvp => kvp.Key))
                {
                    if (costPanelIdx >= ItemCostPanels.Length)
                    {
                        break;
                    }

                    UIInfo uiInfo = item.GameObject.GetComponent<UIInfo>();

                    if (uiInfo != null)
                    {
                        ItemCostPanels[costPanelIdx].ForceShowAmount = transaction.ShowIfEmpty;
                        ItemCostPanels[costPanelIdx].InventoryOverride = transaction.Costs;
                        ItemCostPanels[costPanelIdx].ItemUIInfo = uiInfo;
                        ItemCostPanels[costPanelIdx].UpdateDisplay(transaction.Costs[item]);

                        ++costPanelIdx;
                    }
                }

                // Clear extra cost panels
                for (; costPanelIdx < ItemCostPanels.Length; ++costPanelIdx)
                {
                    ItemCostPanels[costPanelIdx].ForceShowAmount = transaction.ShowIfEmpty;
                    ItemCostPanels[costPanelIdx].UpdateDisplay(0);
                }
            }
        }

		private void Start()
		{
            // The listener is added once at Start, so BuyItem runs only once per click.
            BuyButton.onClick.AddListener(BuyItem);
        }

		private void Update()
		{
            // Disable buy button if not enough money:
            BuyButton.interactable = CanBuy();
        }

        public bool CanBuy()
        {
            return transaction != null && transaction.CanBuy(Gameplay.Instance.Hero.HeroProfile.Inventory);
        }

        public virtual void BuyItem()
        {
            // Checked again here so a call that does not come through the button cannot buy
            // without enough funds.
            if (CanBuy())
            {
                transaction.Buy(Gameplay.Instance.Hero.HeroProfile.Inventory);
            }
        }
    }
}
