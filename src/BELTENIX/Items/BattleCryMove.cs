using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// A melee attack move that creates a battle cry state.
    /// </summary>
    [RequireComponent(typeof(Item))]
    public class BattleCryMove : HeroMeleeAttackMove
    {
        /// <summary>
        /// Same as the melee move, except that the state it creates is a BattleCryState.
        /// </summary>
        public override IEntityState CreateState(Hero hero)
        {
            return new BattleCryState(hero, AttackData);
        }
    }
}
