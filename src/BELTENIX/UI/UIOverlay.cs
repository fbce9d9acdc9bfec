using System.Collections.Generic;
using BELTENIX;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace BELTENIX.UI
{
    [RequireComponent(typeof(Canvas))]
    [RequireComponent(typeof(CanvasScaler))] // so all other canvases inherit the properties of it
    public class UIOverlay : MonoBehaviour
    {
        public List<string> PreloadScenes;
        public List<string> DeferredPreloadScenes;
        public string CurrentSceneName;
        public bool KeepAncestorPreloads = true;
        public bool CloseOnBack = true;

        protected virtual System.Action BackButtonAction
        {
            get
            {
                // Null when CloseOnBack is false, so the back button does nothing for this
                // overlay.
                return CloseOnBack ? Close : (System.Action)null;
            }
        }

        protected void Reset()
        {
        }

        /// <summary>
        /// Without a game instance the overlay cannot be registered, so it is hidden instead of
        /// left visible and unmanaged.
        /// </summary>
        protected virtual void Awake()
        {
            // instance may not be available during Doorgraph constructor here when we register overrides!
            if (BeltenixGame.Instance != null)
                BeltenixGame.Instance.UIStack.Assign(CurrentSceneName, this);
            else
                this.gameObject.SetActive(false);
        }

        protected virtual void OnEnable()
        {
        }

        public virtual void OnPushed()
        {
        }

        public virtual void OnPopped()
        {
        }
        public virtual void OnShow()
        {
            var canvas = GetComponent<Canvas>();
            canvas.sortingLayerName = "UI";
            canvas.worldCamera = Camera.main;

            gameObject.SetActive(true);

            // force uibuttons to play their clicked state animation
            foreach (var selectable in transform.GetComponentsInChildren<Selectable>())
            {
                selectable.enabled = true;
            }
            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                // With an Animator, the hide animation is expected to call HideComplete; without
                // one the object is deactivated at once.
                animator.SetBool("shown", true);
            }

            // register as BackButton observer
            PushDeviceBackButton();
        }

        public virtual void OnHide()
        {
            // we're now exiting, disable the buttons so that the button no longer shows the "glow" from being hovered
            foreach (var selectable in transform.GetComponentsInChildren<Selectable>())
            {
                selectable.enabled = false;
            }

            var animator = GetComponent<Animator>();
            if (animator != null)
            {
                animator.SetBool("shown", false);
            }
            else
            {
                HideComplete();
            }
            PopDeviceBackButton();
        }

        public void HideComplete()
        {
            gameObject.SetActive(false);
        }

        protected virtual void PushDeviceBackButton()
        {
            BeltenixGame.Instance.PushDeviceBackButton(this.BackButtonAction);
        }

        private void PopDeviceBackButton()
        {
            BeltenixGame.Instance.PopDeviceBackButton();
        }

        public virtual void Close()
        {
            BeltenixGame.Instance.UIStack.Pop();
        }

        /// <summary>
        /// For UI behind me to deliver things to me, like rewards from a reward screen being gifted to me.
        /// </summary>
        public virtual void AssignUserData(object userData)
        {
        }
    }
}
