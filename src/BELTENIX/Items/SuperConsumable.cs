/*
 * A consumable that fills the hero's super tanks by FillAmount; it can be used only when the base
 * checks pass and the super is not full.
 */
namespace BELTENIX.Items
{
    public class SuperConsumable : Consumable
    {
        public float FillAmount;

        protected override bool CanUse(Hero hero)
        {
            return base.CanUse(hero) && !hero.Super.IsFull();
        }

        public override void DoEffect(Hero hero)
        {
            hero.Super.FillTanks(FillAmount);
        }
    }
}
