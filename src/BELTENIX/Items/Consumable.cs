/*
 * Consumable item behaviour. Use asks the overridable CanUse whether the hero holds any of this
 * item, and plays the use sound, adding a "_Fail" suffix when the answer is no. On success it
 * plays a particle effect attached to the gameplay hero, runs the overridable DoEffect and removes
 * one unit from the hero's inventory. Subclasses narrow CanUse and supply DoEffect.
 */
using UnityEngine;
namespace BELTENIX.Items
{
    [RequireComponent(typeof(Item))]
    public class Consumable : MonoBehaviour
    {
        public string UseSoundKey;
        public ParticleSystem UseEffect;
        private ParticleSystem particleEffect;

        protected virtual bool CanUse(Hero hero)
        {
            return hero.HeroProfile.Inventory[GetComponent<Item>().Data] > 0;
        }

        public bool Use(Hero hero)
        {
            bool canUse = CanUse(hero);

            // The sound posts whether or not use succeeds. For example, the key "Potion" posts
            // "Potion" on success or "Potion_Fail" on refusal.
            if (!string.IsNullOrEmpty(UseSoundKey))
                Audio.PostEvent(UseSoundKey + (canUse ? string.Empty : "_Fail"));
            if (!canUse)
                return false;

            // The effect is instantiated only on the first successful use, parented to the
            // gameplay hero 0.75 units above its origin, and reused on later uses.
            if (particleEffect == null && UseEffect != null)
            {
                particleEffect = Instantiate(UseEffect, Gameplay.Instance.Hero.transform.position, Quaternion.identity) as ParticleSystem;
                particleEffect.transform.SetParent(Gameplay.Instance.Hero.transform, true);
                particleEffect.transform.localPosition = new Vector3(0, 0.75f, 0f);
            }

            if (particleEffect != null)
            {
                particleEffect.Play();
            }

            DoEffect(hero);
            // The count drops after DoEffect runs, so DoEffect still sees the pre-use amount.
            hero.HeroProfile.Inventory[GetComponent<Item>().Data]--;
            return true;
        }

        public virtual void DoEffect(Hero hero)
        {
        }
    }
}
