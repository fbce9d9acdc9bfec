/*
 * Destroys its own object once an AnimationTriggerHandler on it or a child fires the "Done" key,
 * so the arrow removes itself after its animation; other keys are ignored.
 */
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(AnimationTriggerHandler))]
    public class GoArrow : MonoBehaviour
    {
        public enum Direction
        {
            None, Up, Down, Left, Right
        }

        private void Awake()
        {
            var handler = GetComponentInChildren<AnimationTriggerHandler>();
            handler.OnTrigger += this.OnTrigger;
        }

        private void OnTrigger(string key)
        {
            if (key == "Done")
            {
                Destroy(this.gameObject);
            }
        }
    }
}
