/*
 * Blocks passage with its collider while on, and is switched by a parent Battle through
 * ICustomizable. TurnOn is refused while ProgressionBarrier is active in the hierarchy. Both
 * TurnOn and TurnOff ignore calls that would not change isOn. UpdateState pushes isOn to the child
 * Animators, PolyNavObstacles and the collider. With initial set it skips the sound and jumps each
 * animation to the end of its On or Off clip, and OnEnable reapplies the current state that way.
 */
using BELTENIX.Battles;
using BELTENIX.Quests;
using BELTENIX.World;
using UnityEngine;

namespace BELTENIX.Battles
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(EdgeCollider2D))]
    public class BattleBarrier : MonoBehaviour, ICustomizable
    {
        public GameObject ProgressionBarrier;
        public System.Collections.Generic.List<BattleBarrierPost> Posts = new System.Collections.Generic.List<BattleBarrierPost>();
        public Vector2 PostDimensions = new Vector2(.4f, .1f);
        public Vector2 PostOffset = new Vector2(0f, -.68f);

        /// <summary>
        /// Starts on, so a barrier that never gets a call stays blocking.
        /// </summary>
        bool isOn = true;

        void Reset()
        {
            gameObject.layer = LayerMask.NameToLayer("Obstacles");
        }

        void OnEnable()
        {
            UpdateState(true);
        }

        public void TurnOn(bool initial)
        {
            if (!isOn)
            {
                if (ProgressionBarrier == null || !ProgressionBarrier.activeInHierarchy)
                {
                    isOn = true;
                    UpdateState(initial);
                }
            }
        }

        public void TurnOff(bool initial)
        {
            if (isOn)
            {
                isOn = false;
                UpdateState(initial);
            }
        }

        void UpdateState(bool initial)
        {
            if(!initial)
                Audio.PostEvent(isOn ? "Battle_Barrier_Show" : "Battle_Barrier_Hide", gameObject);

            var anims = GetComponentsInChildren<Animator>();
            foreach(var anim in anims)
            {
                anim.SetBool("State", isOn);
                if (initial)
                    anim.Play(isOn ? "On" : "Off", 0, 1f);
            }

            var navObs = GetComponentsInChildren<PolyNavObstacle>();
            foreach(var navOb in navObs)
            {
                navOb.enabled = isOn;
            }

            GetComponent<Collider2D>().enabled = isOn;
        }
    }
}
