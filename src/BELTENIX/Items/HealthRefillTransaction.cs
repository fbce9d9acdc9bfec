/*
 * Shop transaction that refills hero hearts for coins, sized both by what the hero can afford and
 * by the room the heart containers leave. Costs and rewards are recomputed in Awake and one frame
 * after any change to coins, hearts or heart containers in the merged inventory. Buying is refused
 * when nothing can be refilled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace BELTENIX.Items
{
    public class HealthRefillTransaction : Transaction
    {
        [ItemID(typeof(Item))]
        public UnityGuid HeroHeartID;

        [ItemID(typeof(Item))]
        public UnityGuid HeroHeartContainerID;

        [ItemID(typeof(Item))]
        public UnityGuid CoinsID;

        public int CoinsPerHeart = 3;

        private int heartRefillAmount;

        public override bool ShowIfEmpty { get { return true; } }

        private void Awake()
        {
            Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
            UpdateAmounts();
        }

        private void OnDestroy()
        {
            Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
        }

        public override bool CanBuy(Inventory inventory)
        {
            return base.CanBuy(inventory) && heartRefillAmount > 0;
        }

        /// <summary>
        /// Only changes to the three relevant items trigger a recompute; all other inventory
        /// changes are ignored.
        /// </summary>
        private void OnInventoryChanged(Inventory inventory, ItemData itemKey, int newAmount, InventoryChangedType type)
        {
            if (itemKey.ItemID == CoinsID || itemKey.ItemID == HeroHeartID || itemKey.ItemID == HeroHeartContainerID)
                StartCoroutine(DelayUpdate());
        }

        /// <summary>
        /// Recomputes one frame later, after the current frame's inventory change has been handled.
        /// </summary>
        private IEnumerator DelayUpdate()
        {
            yield return null;
            UpdateAmounts();
        }

        private void UpdateAmounts()
        {
            int hearts = Gameplay.Instance.Hero.HeroProfile.Inventory[HeroHeartID];
            int containers = Gameplay.Instance.Hero.HeroProfile.Inventory[HeroHeartContainerID];
            int coins = Gameplay.Instance.Hero.HeroProfile.Inventory[CoinsID];

            // For example, with 10 coins, 3 containers and 1 heart: min(10/3 = 3, 3-1 = 2) = 2
            // hearts for 6 coins. Integer division drops leftover coins.
            heartRefillAmount = Mathf.Min(coins / CoinsPerHeart, containers - hearts);

            Costs.Clear();
            Costs[CoinsID] = heartRefillAmount * CoinsPerHeart;

            Rewards.Clear();
            // The reward shows at least one heart even when none can be refilled. In that case the
            // cost is 0 and CanBuy returns false.
            Rewards[HeroHeartID] = Mathf.Max(heartRefillAmount, 1);
        }
    }
}
