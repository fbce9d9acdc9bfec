/*
 * Plays a heart piece or heart container pickup: PlayCompletionAnimation stores the info and
 * callback, posts a pickup sound and starts the matching animator clip. Animation events relayed
 * by AnimationTriggerHandler then shake the camera on "Shake" and, on "Done", pass the stored info
 * to the callback and destroy this object.
 */
using System;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// A heart piece completion plays a completion animation on an animator.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(AnimationTriggerHandler))]
    public class HeartPieceCompletion : MonoBehaviour, IPieceCompletion
    {
        private static readonly string[] HEART_PIECE_ANIMS = { "HeartContainer", "HeartPiece1", "HeartPiece2", "HeartPiece3", "HeartPiece4" };

        private Animator animator;
        /// <summary>
        /// Kept until the "Done" trigger, so the callback receives the same info the animation was
        /// started with.
        /// </summary>
        private Hud.CompletionAnimationInfo info;
        private Action<Hud.CompletionAnimationInfo> callback;

        void Awake()
        {
            animator = GetComponent<Animator>();
            GetComponent<AnimationTriggerHandler>().OnTrigger += OnTrigger;
        }

        public void PlayCompletionAnimation(Hud.CompletionAnimationInfo info, Action<Hud.CompletionAnimationInfo> callback)
        {
            this.info = info;
            this.callback = callback;

            // As for super pieces: 1 to 4 plays a piece clip, 0 the full container; other values
            // play nothing.
            if (info.Pieces < 0 || info.Pieces >= HEART_PIECE_ANIMS.Length)
            {
                // Returns before any sound or clip, though the info and callback above are already
                // stored.
                return;
            }
            Audio.PostEvent(info.Pieces == 0 ? "Heart_Container_Pickup" : "Heart_Piece_Pickup");
            animator.Play(HEART_PIECE_ANIMS[info.Pieces]);
        }

        private void OnTrigger(string key)
        {
            if (key == "Shake")
            {
                Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
            }
            else if (key == "Done")
            {
                if (callback != null)
                {
                    callback(info);
                }

                // Runs after the callback, so the callback still sees this object alive.
                Destroy(this.gameObject);
            }
        }

        Transform IPieceCompletion.transform { get { return transform; } }

        GameObject IPieceCompletion.gameObject { get { return gameObject; } }
    }
}
