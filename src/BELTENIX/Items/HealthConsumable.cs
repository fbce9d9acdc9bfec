/*
 * Consumable that heals the hero by HealAmount, usable only while the hero is alive, below maximum
 * health and holding at least one.
 */
using UnityEngine;
namespace BELTENIX.Items
{
    public class HealthConsumable : Consumable
    {
        public int HealAmount;

        protected override bool CanUse(Hero hero)
        {
            return base.CanUse(hero) && hero.Health.Value < hero.Health.MaxValue && hero.Health.Value > 0;
        }

        public override void DoEffect(Hero hero)
        {
            hero.Health.Heal(HealAmount);
        }
    }
}
