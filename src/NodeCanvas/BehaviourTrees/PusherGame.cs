/*
 * Touch-driven minigame in which every active touch spawns a glow under ContentParent. Each frame,
 * every Rigidbody2D below ContentParent is pushed away from all glows with an inverse-square
 * force. Touch handlers are attached on execute and detached on stop or destroy, and they keep one
 * glow per touch ID in a shared dictionary. The task never ends itself. On stop, bodies fade and
 * are destroyed after a short delay, and the glows are removed.
 */
using DG.Tweening;
using BELTENIX;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.BehaviourTrees 
{
    [Category("BELTENIX - Comics")]
    [Name("PusherGame")]
	[Description("Push game. Players touch the screen to repel RigidBody2Ds.")]
    public class PusherGame : ActionTask {

	    /// <summary>
	    /// Bodies and glows live under this object, and force positions are measured in its local
	    /// space.
	    /// </summary>
	    public BBGameObject ContentParent;

        public BBFloat RepelStrength = 100000;

        /// <summary>
        /// Summed forces with a magnitude below this are not applied at all.
        /// </summary>
        private const float FORCE_MIN = 0.1f;
        /// <summary>
        /// Used both as the fade duration and as the destroy delay, so objects vanish just as they
        /// finish fading.
        /// </summary>
        private const float DESTROY_DELAY = 1f;

        /// <summary>
        /// Keyed by touch ID. Dictionary.Add throws on a key that is already present, so an ID must
        /// end before it can begin again.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, Image> repelGlows = new System.Collections.Generic.Dictionary<int, Image>();

        /// <summary>
        /// Only touch handlers are attached here and no EndAction is called, so the task runs until
        /// it is stopped.
        /// </summary>
        protected override void OnExecute()
        {
            TouchController.Instance.OnTouchBegan += TouchBegan;
            TouchController.Instance.OnTouchMoved += TouchMoved;
            TouchController.Instance.OnTouchEnded += TouchEnded;
        }

        protected override void OnUpdate () {

            // The children are collected every frame, so bodies added or destroyed during play are
            // picked up.
            var bodies = ContentParent.value.GetComponentsInChildren<Rigidbody2D>();

            foreach(var body in bodies)
            {
                var totalForce = Vector2.zero;

                foreach(var repelGlow in repelGlows.Values)
                {
                    // Vector between the repel glow and the body (center to center).
                    var delta = (Vector2)SceneUtil.PositionInSpace(body.transform, ContentParent.value.transform) - (Vector2) repelGlow.transform.localPosition;
                    // With RepelStrength 100000 and a distance of 100, distanceSquared is 10000,
                    // giving a force of 10 along delta.
                    var distanceSquared = delta.sqrMagnitude;

                    // Add force proportional to inverse distance squared.
                    totalForce += RepelStrength.value / distanceSquared * delta.normalized;
                }

                if(totalForce.magnitude >= FORCE_MIN)
                {
                    body.AddForce( totalForce );
                }
            }
        }

        /// <summary>
        /// Handlers are detached first so that no new glow can be added while the collections are
        /// being torn down.
        /// </summary>
        protected override void OnStop()
        {
            UnregisterTouches();

            var bodies = ContentParent.value.GetComponentsInChildren<Rigidbody2D>();
            foreach(var body in bodies)
            {
                var canvasGroup = body.GetComponent<CanvasGroup>();
                if(canvasGroup != null)
                {
                    canvasGroup.DOFade(0f, DESTROY_DELAY);
                }

                // Wait a little bit for whatever animation to occur.
                DestroyObject(body.gameObject, DESTROY_DELAY);
            }

            foreach(var repelGlow in repelGlows.Values)
            {
                // The stop sound is posted once for each glow that is still held, that is, for
                // each touch still down.
                Audio.PostEvent("Comic05_HeroTonic_07_TouchStop");

                DestroyObject(repelGlow.gameObject);
            }

            // The dictionary is emptied so that a later run starts with no stale IDs or destroyed
            // glows.
            repelGlows.Clear();
        }

        void OnDestroy()
        {
            // Removing a handler that was never added is a no-op for C# events, so this is
            // harmless if the task never ran.
            UnregisterTouches();
        }

        private void UnregisterTouches() {
            TouchController.Instance.OnTouchBegan -= TouchBegan;
            TouchController.Instance.OnTouchMoved -= TouchMoved;
            TouchController.Instance.OnTouchEnded -= TouchEnded;
        }
        
        private void TouchBegan(TouchInfo touchInfo) {
            Audio.PostEvent("Comic05_HeroTonic_07_TouchStart");

            // Create a repel box on the touch.

            const string REPEL_GLOW_PREFAB = "Prefabs/Comics/Pusher";
            var loadedRepelGlow = Resources.Load<Image>(REPEL_GLOW_PREFAB);
            // The glow is spawned at the touch's world position. SetParent with worldPositionStays
            // true then keeps that position under ContentParent.
            Image repelGlow = Object.Instantiate(loadedRepelGlow, touchInfo.PositionUnits, Quaternion.identity) as Image;
            repelGlow.transform.SetParent(ContentParent.value.transform, true);
            repelGlow.transform.localScale = Vector3.one; //set to one to prevent scaling based on initial match space

            repelGlows.Add(touchInfo.ID, repelGlow);
        }

        private void TouchMoved (TouchInfo touchInfo) {
            Image repelGlow;
            // Moves for IDs with no glow are ignored, such as touches that began before the
            // handlers were attached.
            if (!repelGlows.TryGetValue(touchInfo.ID, out repelGlow))
                return;
            repelGlow.transform.position = touchInfo.PositionUnits;
        }

        private void TouchEnded (TouchInfo touchInfo) {
            // The stop sound plays before the lookup, so it also plays for untracked touches.
            Audio.PostEvent("Comic05_HeroTonic_07_TouchStop");

            Image repelGlow;
            if (!repelGlows.TryGetValue(touchInfo.ID, out repelGlow))
                return;
            DestroyObject(repelGlow.gameObject);
            repelGlows.Remove(touchInfo.ID);
        }
    }
}
