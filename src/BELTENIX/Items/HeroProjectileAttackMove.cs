/*
 * Projectile attack move. Key is the name of the data's attack type and Order comes from the same
 * data. Each CreateState call returns a new HeroProjectileAttackState built from AttackData for
 * the given hero.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    /// <summary>
    /// Creates the state for performing a projectile attack.
    /// </summary>
    [RequireComponent(typeof(HeroMoveItem))]
    public class HeroProjectileAttackMove : MonoBehaviour, IHeroAttackMove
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

        public HeroProjectileAttackData AttackData;

        public virtual IEntityState CreateState(Hero hero)
        {
            return new HeroProjectileAttackState(hero, AttackData);
        }
    }
}
