/*
 * A shop offer in which Requirements control both whether it is shown and whether it can be
 * bought; Costs are taken from the inventory and Rewards are added to it. CanShopSell decides
 * visibility, CanBuy checks that the player can afford it and stays within reward limits, and Buy
 * plays the sound, makes the exchange, and counts consumable rewards in the hero's statistics.
 */
using BELTENIX.Items;
using System.Collections.Generic;
using UnityEngine;

namespace BELTENIX.Items
{
    public class Transaction : MonoBehaviour
    {
        public string BuySound;
        public Inventory Requirements;

        public Inventory Costs;

        public Inventory Rewards;
        
        public bool HideIfPurchased;

        public virtual bool ShowIfEmpty
        {
            get { return false; }
        }

        public bool CanShopSell(Inventory inventory)
        {
            // The offer is hidden when the requirements are missing, or when HideIfPurchased is
            // set and the inventory already holds the rewards.
            if (!inventory.Contains(Requirements) || (HideIfPurchased && inventory.Contains(Rewards)))
            {
                return false;
            }

            return true;
        }

        public virtual bool CanBuy(Inventory inventory)
        {
            if(!inventory.Contains(Requirements) || !inventory.Contains(Costs))
            {
                return false;
            }

            //use greater than, not equal
            foreach (KeyValuePair<ItemData, int> rewardPair in Rewards.Items)
            {
                // Rejects a reward that would go past the maximum. Example: with a max of 5 and a
                // reward of 2, holding 3 passes because 3 > 3 is false, so the total reaches
                // exactly 5; holding 4 fails.
                if (inventory[rewardPair.Key] > rewardPair.Key.GetMaxAmount(inventory) - rewardPair.Value)
                {
                    return false;
                }
            }

            return true;
        }

        public bool Buy(Inventory inventory)
        {
            if (!string.IsNullOrEmpty(BuySound))
            {
                Audio.PostEvent(BuySound);
            }

            if (inventory.Subtract(Costs))
            {
                inventory.Add(Rewards);

                // The statistic goes up once per purchase, however many consumable kinds the
                // rewards include.
                if (Rewards[Gameplay.Instance.Hero.HealthConsumableItemID] > 0 || Rewards[Gameplay.Instance.Hero.SuperConsumableItemID] > 0 
                    || Rewards[Gameplay.Instance.Hero.ReviveConsumableItemID] > 0)
                {
                    Gameplay.Instance.Hero.HeroProfile.Statistics[Saves.Statistic.ConsumablesObtained]++;
                }

                return true;
            }

            return false;
        }
    }
}
