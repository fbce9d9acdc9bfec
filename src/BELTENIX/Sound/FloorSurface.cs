/*
 * A trigger area, tagged with a FloorType, that adds itself to the hero's floor surfaces on enter
 * and removes itself on exit.
 */
using UnityEngine;

namespace BELTENIX.Sound
{
    public class FloorSurface : MonoBehaviour
    {
        public FloorType Type;

        /// <summary>
        /// Runs when the component is added or reset in the editor and puts the object on the
        /// HeroTrigger layer.
        /// </summary>
        void Reset()
        {
            gameObject.layer = LayerMask.NameToLayer("HeroTrigger");
        }

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            Gameplay.Instance.Hero.AddFloorSurface(this);
        }

        protected virtual void OnTriggerExit2D(Collider2D other)
        {
            Gameplay.Instance.Hero.RemoveFloorSurface(this);
        }

        public enum FloorType
        {
            Concrete,
            Dirt,
            Generic,
            Grass,
            Grass_Dense,
            Sand,
            Wood,
        }
    }
}
