using UnityEngine;
namespace BELTENIX.Items
{
    /// <summary>
    /// Damage bonus of a boost item. It applies to hero attacks whose type shares a flag with
    /// AttackType: the multiplier first, then the adder.
    /// </summary>
    public class HeroDamageBoost : MonoBehaviour
    {
        [BitMask(typeof(Hero.AttackType))]
        public Hero.AttackType AttackType;
        public float DamageMultiplier = 1f;
        public int DamageAdder;
    }
}
