/*
 * A hero projectile attack move on an item; it creates a PowerFistState from the hero and its
 * attack data.
 */
using BELTENIX.Items;
using UnityEngine;

namespace BELTENIX.Items
{
    [RequireComponent(typeof(Item))]
    public class PowerFistMove : HeroProjectileAttackMove
    {
        public override IEntityState CreateState(Hero hero)
        {
            return new PowerFistState(hero, AttackData);
        }
    }
}
