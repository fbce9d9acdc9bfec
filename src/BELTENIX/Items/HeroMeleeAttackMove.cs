/*
 * Melee attack move. Key is the name of the data's attack type, Order comes from the data, and
 * CreateState builds a HeroMeleeAttackState. Subclasses can override CreateState to return another
 * state built from the same AttackData.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Creates the state for performing a melee attack.
    /// </summary>
    [RequireComponent(typeof(HeroMoveItem))]
    public class HeroMeleeAttackMove : MonoBehaviour, IHeroAttackMove
    {
        public string Key
        {
            get { return AttackData.HeroAttackType.ToString(); }
        }

        public int Order
        {
            get { return AttackData.Order; }
        }

        public HeroMeleeAttackData AttackData;

        public virtual IEntityState CreateState(Hero hero)
        {
            return new HeroMeleeAttackState(hero, AttackData);
        }
    }
}
