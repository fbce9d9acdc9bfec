/*
 * Slides a scrolling foreground layer between two heights as the hero passes tunnel triggers. An
 * Enter trigger tweens the layer OFFSET_Y below its starting local height, and an Exit trigger
 * tweens it back, each over DURATION seconds with DOTween. Both play the matching audio event.
 */
using BELTENIX.Items.Pickups;
using DG.Tweening;
using UnityEngine;

namespace BELTENIX.Driving
{
    [RequireComponent(typeof(Collider2D))]
    public class TunnelTransition : MonoBehaviour
    {
        // Offset for the positions of foreground layer with different heroes
        const float OFFSET_Y = 2f;
        const float DURATION = 2f;

        public enum TransitionType
        {
            Enter,
            Exit,
        }

        public TransitionType Transition;

        public Transform ScrollingForeground;

        float initialY;

        protected void Reset()
        {
            // Editor-only setup: puts the object on the hero trigger layer and makes its collider
            // a trigger.
            gameObject.layer = LayerMask.NameToLayer("HeroTrigger");
            Collider2D col = GetComponent<Collider2D>();
            col.isTrigger = true;
        }

        protected void Awake()
        {
            // Both tweens target heights based on this starting value, so repeated Enter triggers
            // aim at the same height instead of stacking.
            initialY = ScrollingForeground.localPosition.y;
        }

        /// <summary>
        /// The callback does not check what touched it; which colliders can reach it depends on the
        /// layer set in Reset.
        /// </summary>
        protected void OnTriggerEnter2D(Collider2D other)
        {
            if (Transition == TransitionType.Enter)
            {
                Audio.PostEvent("Tunnel_Enter");
                ScrollingForeground.DOLocalMoveY(initialY - OFFSET_Y, DURATION);
            }
            else
            {
                Audio.PostEvent("Tunnel_Exit");
                ScrollingForeground.DOLocalMoveY(initialY, DURATION);
            }
        }
    }
}
