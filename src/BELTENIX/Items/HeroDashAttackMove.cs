/*
 * Dash attack move. Key is the name of the data's attack type and Order comes from the same data.
 * Each CreateState call builds a new HeroDashAttackState for the given hero from AttackData.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Creates the state for performing a dash attack.
    /// </summary>
    [RequireComponent(typeof(HeroMoveItem))]
    public class HeroDashAttackMove : MonoBehaviour, IHeroAttackMove
    {
        public string Key
        {
            get
            {
                return AttackData.HeroAttackType.ToString();
            }
        }

        public int Order
        {
            get { return AttackData.Order; }
        }

        public HeroDashAttackData AttackData;

        public virtual IEntityState CreateState(Hero hero)
        {
            return new HeroDashAttackState(hero, AttackData);
        }
    }
}
