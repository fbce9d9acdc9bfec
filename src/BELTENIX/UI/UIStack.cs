using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BELTENIX.UI
{
    /// <summary>
    /// The stack of overlay screens, each keyed by its scene name. An overlay scene is loaded
    /// additively, kept across room loads and unloaded once popped. A push shows its overlay as
    /// soon as the scene has loaded, in stack order; callOnPop hides the overlays beneath until
    /// the pushed one is popped, while a push without it is drawn over them.
    /// </summary>
    public class UIStack
    {
        private class Entry
        {
            public UIOverlayHandle Handle;
            public Action<object> Callback;
            public bool CoversBelow;
            public object PushArg;
            public bool Pushed;
            public bool Shown;
            public readonly List<Entry> Covered = new List<Entry>();
        }

        private readonly Dictionary<string, UIOverlayHandle> handles = new Dictionary<string, UIOverlayHandle>();
        private readonly List<UIOverlayHandle> loading = new List<UIOverlayHandle>();
        private readonly List<Entry> stack = new List<Entry>();

        public UIStack()
        {
            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        /// <summary>
        /// Starts loading the overlay scene unless it is already loaded or loading.
        /// </summary>
        public UIOverlayHandle Load(string sceneName)
        {
            UIOverlayHandle handle;
            if (!handles.TryGetValue(sceneName, out handle))
            {
                handle = new UIOverlayHandle(sceneName);
                handles.Add(sceneName, handle);
                loading.Add(handle);
                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            return handle;
        }

        /// <summary>
        /// Called by each overlay as it wakes; the overlay stays hidden until pushed.
        /// </summary>
        public void Assign(string sceneName, UIOverlay overlay)
        {
            UIOverlayHandle handle;
            if (!handles.TryGetValue(sceneName, out handle))
            {
                // Not loaded through the stack: the overlay's own hierarchy stands for its scene.
                handle = new UIOverlayHandle(sceneName) { IsLoaded = true };
                handle.Roots.Add(overlay.transform.root.gameObject);
                UnityEngine.Object.DontDestroyOnLoad(overlay.gameObject);
                handles.Add(sceneName, handle);
            }
            handle.Overlay = overlay;
            overlay.gameObject.SetActive(false);

            foreach (var name in overlay.PreloadScenes)
                handle.Preloads.Add(Load(name));
        }

        public void Push(string sceneName, Action<object> callback = null, bool callOnPop = true, object pushArg = null)
        {
            Push(Load(sceneName), callback, callOnPop, pushArg);
        }

        public void Push(UIOverlayHandle handle, Action<object> callback = null, bool callOnPop = true, object pushArg = null)
        {
            stack.Add(new Entry { Handle = handle, Callback = callback, CoversBelow = callOnPop, PushArg = pushArg });
            ShowPending();
        }

        /// <summary>
        /// Pops the top overlay: it is hidden and unloaded, the overlays it covered are shown
        /// again, then its callback gets the result.
        /// </summary>
        public void Pop(object result = null)
        {
            if (stack.Count == 0)
            {
                Debug.LogWarning("UIStack: nothing to pop.");
                return;
            }

            var entry = stack[stack.Count - 1];
            stack.RemoveAt(stack.Count - 1);
            Close(entry);
            foreach (var covered in entry.Covered)
            {
                if (stack.Contains(covered))
                    Show(covered);
            }
            Unload(entry.Handle);

            if (entry.Callback != null)
                entry.Callback(result);
        }

        /// <summary>
        /// Pops every overlay, top first, each callback getting null. Objects go at the end of the
        /// frame.
        /// </summary>
        public void Clear()
        {
            var entries = stack.ToArray();
            stack.Clear();
            for (int i = entries.Length - 1; i >= 0; i--)
            {
                Close(entries[i]);
                Unload(entries[i].Handle);
                if (entries[i].Callback != null)
                    entries[i].Callback(null);
            }
        }

        /// <summary>
        /// The scene name of the top overlay, or null when the stack is empty.
        /// </summary>
        public string Peek()
        {
            return stack.Count > 0 ? stack[stack.Count - 1].Handle.SceneName : null;
        }

        private void ShowPending()
        {
            for (int i = 0; i < stack.Count; i++)
            {
                var entry = stack[i];
                if (entry.Pushed)
                    continue;
                if (!entry.Handle.IsLoaded)
                    return;
                if (entry.Handle.Overlay == null)
                    continue;

                if (entry.CoversBelow)
                {
                    // Only the overlay right beneath is hidden while covered; lower ones were already
                    // under it.
                    for (int j = i - 1; j >= 0; j--)
                    {
                        if (stack[j].Shown)
                        {
                            stack[j].Handle.Overlay.OnHide();
                            stack[j].Shown = false;
                            entry.Covered.Add(stack[j]);
                            break;
                        }
                    }
                }
                Show(entry);
            }
        }

        private void Show(Entry entry)
        {
            var handle = entry.Handle;
            var overlay = handle.Overlay;
            if (!entry.Pushed)
            {
                entry.Pushed = true;
                overlay.AssignUserData(entry.PushArg);
                overlay.OnPushed();
            }
            overlay.OnShow();
            entry.Shown = true;

            if (!handle.DeferredPreloadsLoaded)
            {
                handle.DeferredPreloadsLoaded = true;
                foreach (var name in overlay.DeferredPreloadScenes)
                    handle.Preloads.Add(Load(name));
            }

            if (!overlay.KeepAncestorPreloads)
            {
                foreach (var other in stack.Where(e => e != entry).ToArray())
                {
                    foreach (var preload in other.Handle.Preloads.Where(p => !handle.Preloads.Contains(p)).ToArray())
                    {
                        other.Handle.Preloads.Remove(preload);
                        Unload(preload);
                    }
                }
            }
        }

        private void Close(Entry entry)
        {
            if (entry.Shown)
            {
                entry.Shown = false;
                entry.Handle.Overlay.OnHide();
            }
            if (entry.Pushed)
                entry.Handle.Overlay.OnPopped();
        }

        /// <summary>
        /// Unloads an overlay scene unless the stack still shows or preloads it, then its own
        /// preloads likewise.
        /// </summary>
        private void Unload(UIOverlayHandle handle)
        {
            UIOverlayHandle registered;
            if (!handles.TryGetValue(handle.SceneName, out registered) || registered != handle)
                return;
            if (stack.Any(e => e.Handle == handle || e.Handle.Preloads.Contains(handle)))
                return;

            handles.Remove(handle.SceneName);
            if (handle.IsLoaded)
                Destroy(handle);

            foreach (var preload in handle.Preloads)
                Unload(preload);
        }

        private static void Destroy(UIOverlayHandle handle)
        {
            foreach (var root in handle.Roots)
            {
                if (root != null)
                    UnityEngine.Object.Destroy(root);
            }
            if (handle.Scene.isLoaded)
                SceneManager.UnloadSceneAsync(handle.Scene);
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            var handle = loading.FirstOrDefault(h => h.SceneName == scene.name);
            if (handle == null)
                return;
            loading.Remove(handle);

            // Room scenes load in single mode, so the overlay's objects move out of their scene.
            handle.Scene = scene;
            foreach (var root in scene.GetRootGameObjects())
            {
                UnityEngine.Object.DontDestroyOnLoad(root);
                handle.Roots.Add(root);
            }
            handle.IsLoaded = true;

            UIOverlayHandle registered;
            if (!handles.TryGetValue(handle.SceneName, out registered) || registered != handle)
            {
                // Popped before it finished loading.
                Destroy(handle);
                return;
            }
            if (handle.Overlay == null)
                Debug.LogError("UIStack: scene \"" + scene.name + "\" has no UIOverlay assigned under its name.");

            ShowPending();
        }
    }
}
