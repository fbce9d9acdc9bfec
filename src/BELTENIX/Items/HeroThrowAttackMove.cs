/*
 * Throw attack move that requires only an Item component. Key and Order come from ThrowData, and
 * CreateState returns a new HeroThrowAttackState.
 */
using UnityEngine;
namespace BELTENIX.Items
{
    /// <summary>
    /// Creates the state for performing a throw attack.
    /// </summary>
    [RequireComponent(typeof(Item))]
    public class HeroThrowAttackMove : MonoBehaviour, IHeroAttackMove
    {
        public HeroThrowAttackData ThrowData;

        public string Key
        {
            get { return ThrowData.HeroAttackType.ToString(); }
        }

        public int Order
        {
            get { return ThrowData.Order; }
        }

        public virtual IEntityState CreateState(Hero hero)
        {
            return new HeroThrowAttackState(hero, ThrowData);
        }
    }
}
