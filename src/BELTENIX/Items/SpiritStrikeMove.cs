/*
 * A hero projectile attack move on an item; it creates a SpiritStrikeState from the hero and its
 * attack data.
 */
using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.Items
{
    [RequireComponent(typeof(Item))]
    public class SpiritStrikeMove : HeroProjectileAttackMove
    {
        public override IEntityState CreateState(Hero hero)
        {
            return new SpiritStrikeState(hero, AttackData);
        }
    }
}
