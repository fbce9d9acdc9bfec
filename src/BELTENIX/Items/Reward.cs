using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Requires an Items to work. Generically used by albion natives in exchange for services
    /// </summary>
    [RequireComponent(typeof(Item))]
    public class Reward : MonoBehaviour
    {
        public Inventory RequiredItems;

        public Inventory RewardItems;

        public bool IsAvailable(Hero hero)
        {
            // Available only while the hero can still take one more of this item and already holds
            // every required item.
            return !hero.HeroProfile.Inventory.IsAtMax(GetComponent<Item>().Data) && hero.HeroProfile.Inventory.Contains(RequiredItems);
        }

        public void GrantReward(Hero hero)
        {
            // Required items are checked but never removed here.
            hero.HeroProfile.Inventory.Add(RewardItems);
            // Each grant adds one of this item, so once its max is reached the reward stops being
            // available.
            hero.HeroProfile.Inventory[GetComponent<Item>().Data]++;
        }
    }
}
