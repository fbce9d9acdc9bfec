/*
 * Plays a pickup animation on the attached Animator. The clip and sound are chosen by how many
 * pieces info.Pieces reports: 1 to 4 play the matching piece clip, and 0 plays the tank clip with
 * its own sound. Any other value matches no case and plays nothing. Animation events arrive
 * through the AnimationTriggerHandler. "Shake" shakes the camera for 0.25 seconds. "Done" hands
 * the stored info back to the caller's callback and then destroys this object, so each instance
 * completes once.
 */
using System;
using UnityEngine;

namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// A super piece completion plays a completion animation on an animator.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(AnimationTriggerHandler))]
    public class SuperPieceCompletion : MonoBehaviour, IPieceCompletion
    {
        private const string SUPER_PIECE_ANIM_1 = "SuperPiece1";
        private const string SUPER_PIECE_ANIM_2 = "SuperPiece2";
        private const string SUPER_PIECE_ANIM_3 = "SuperPiece3";
        private const string SUPER_PIECE_ANIM_4 = "SuperPiece4";
        private const string SUPER_TANK_ANIM = "SuperTank";

        private Animator animator;
        private AnimationTriggerHandler animationTriggerHandler;
        private Hud.CompletionAnimationInfo info;
        private Action<Hud.CompletionAnimationInfo> callback;

        void Awake()
        {
            animator = GetComponent<Animator>();
            animationTriggerHandler = GetComponent<AnimationTriggerHandler>();
            
            animationTriggerHandler.OnTrigger += OnTrigger;
        }

        public void PlayCompletionAnimation (Hud.CompletionAnimationInfo info, Action<Hud.CompletionAnimationInfo> callback)
        {
            // Both values are stored so the later "Done" trigger can return the same info to the
            // same callback.
            this.info = info;
            this.callback = callback;

            switch (info.Pieces)
            {
                case 4:
                    Audio.PostEvent("Super_Piece_Pickup");
                    animator.Play(SUPER_PIECE_ANIM_4);
                    break;
                case 3:
                    Audio.PostEvent("Super_Piece_Pickup");
                    animator.Play(SUPER_PIECE_ANIM_3);
                    break;
                case 2:
                    Audio.PostEvent("Super_Piece_Pickup");
                    animator.Play(SUPER_PIECE_ANIM_2);
                    break;
                case 1:
                    Audio.PostEvent("Super_Piece_Pickup");
                    animator.Play(SUPER_PIECE_ANIM_1);
                    break;
                // Zero pieces is the case for a full container rather than a single piece, so it
                // gets its own sound and clip.
                case 0:
                    Audio.PostEvent("Super_Container_Pickup");
                    animator.Play(SUPER_TANK_ANIM);
                    break;
            }
        }

        private void OnTrigger (string key)
        {
            if (key == "Shake")
            {
                Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, 0.25f);
            }
            else if (key == "Done")
            {
                // The callback is optional, and the object is destroyed whether or not one was
                // given.
                if (callback != null)
                {
                    callback(info);
                }
                
                Destroy(this.gameObject);
            }
        }
        
        /// <summary>
        /// The explicit interface members expose this component's own transform and gameObject
        /// through IPieceCompletion.
        /// </summary>
        Transform IPieceCompletion.transform { get { return transform; } }

        GameObject IPieceCompletion.gameObject { get { return gameObject; } }
    }
}
