/*
 * Tracks one overlay scene: its name, overlay, roots and preloads, and whether it has loaded; the
 * changing members are set only within the assembly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BELTENIX.UI
{
    /// <summary>
    /// An overlay scene loaded by UIStack. Yield waits until the scene has loaded.
    /// </summary>
    public class UIOverlayHandle
    {
        public string SceneName { get; private set; }
        public UIOverlay Overlay { get; internal set; }
        public bool IsLoaded { get; internal set; }

        internal Scene Scene;
        internal bool DeferredPreloadsLoaded;
        internal readonly List<GameObject> Roots = new List<GameObject>();
        internal readonly List<UIOverlayHandle> Preloads = new List<UIOverlayHandle>();

        public UIOverlayHandle(string sceneName)
        {
            SceneName = sceneName;
        }

        public IEnumerator Yield
        {
            get
            {
                // Yields once per step until IsLoaded turns true, so a coroutine waiting on this
                // resumes after loading; it never ends if the scene never loads.
                while (!IsLoaded)
                    yield return null;
            }
        }
    }
}
