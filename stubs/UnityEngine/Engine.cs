// Stand-in for Unity's player loop: the frame loop the host and the tests drive, message dispatch by reflection, coroutines, Invoke and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Not part of Unity: the entry points through which the host and the tests drive the stand-in.
    /// One <see cref="Step"/> is one frame.
    /// </summary>
    public static class Engine
    {
        private static readonly List<GameObject> gameObjects = new List<GameObject>();
        private static readonly List<Component> components = new List<Component>();
        private static readonly List<ScriptableObject> scriptableObjects = new List<ScriptableObject>();
        private static readonly List<Component> pendingStart = new List<Component>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> invokes = new List<PendingInvoke>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo[]> messageCache = new Dictionary<(Type, string), MethodInfo[]>();
        private static int creatingAssets;
        private static float fixedAccumulator;

        /// <summary>Hooks of the other stand-ins (physics, animation, tweens, UI), run at their place in the frame.</summary>
        internal static readonly List<Action> FixedStepHooks = new List<Action>();
        internal static readonly List<Action> UpdateHooks = new List<Action>();
        internal static readonly List<Action> AnimationHooks = new List<Action>();
        internal static readonly List<Action> LateUpdateHooks = new List<Action>();
        internal static readonly List<Action> ResetHooks = new List<Action>();

        internal static bool CreatingAssets => creatingAssets > 0;

        /// <summary>While the returned scope is open, new GameObjects are assets (prefabs): never active, never updated, cloned by Instantiate.</summary>
        public static IDisposable PrefabScope() => new AssetScope();

        private sealed class AssetScope : IDisposable
        {
            private bool disposed;
            public AssetScope() { creatingAssets++; }
            public void Dispose() { if (!disposed) { disposed = true; creatingAssets--; } }
        }

        /// <summary>Creates an empty prefab: a GameObject outside every scene.</summary>
        public static GameObject NewPrefab(string name)
        {
            using (PrefabScope()) return new GameObject(name);
        }

        #region Registration

        internal static void RegisterGameObject(GameObject go)
        {
            gameObjects.Add(go);
            go.sceneData = go.isAsset ? null : SceneManager.SceneForNewObjects;
            AddRoot(go, go.sceneData);
        }

        internal static void AddRoot(GameObject go, SceneData scene)
        {
            go.sceneData = scene;
            if (scene != null && !scene.roots.Contains(go)) scene.roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go)
        {
            go.sceneData?.roots.Remove(go);
        }

        internal static int RootIndex(GameObject go) => go.sceneData?.roots.IndexOf(go) ?? 0;

        internal static void SetSceneRecursive(GameObject go, SceneData scene, bool isAsset)
        {
            go.sceneData = scene;
            go.isAsset = isAsset;
            foreach (var child in go.transform.children) SetSceneRecursive(child.gameObject, scene, isAsset);
        }

        internal static void RegisterComponent(Component c) { components.Add(c); }

        internal static void RegisterScriptableObject(ScriptableObject so) { scriptableObjects.Add(so); }

        internal static IEnumerable<GameObject> LiveGameObjects() => gameObjects.Where(g => !g.isDestroyed && !g.isAsset).ToArray();

        internal static IEnumerable<Component> LiveComponents()
            => components.Where(c => !c.isDestroyed && c.gameObject != null && !c.gameObject.isDestroyed && !c.gameObject.isAsset).ToArray();

        internal static IEnumerable<ScriptableObject> LiveScriptableObjects() => scriptableObjects.Where(s => !s.isDestroyed).ToArray();

        #endregion

        #region Activation

        private static bool IsRunning(Component c)
            => !c.isDestroyed && (!(c is Behaviour b) || b.enabled) && c.gameObject != null && c.gameObject.activeInHierarchy;

        private static int buildDepth;
        private static readonly List<Component> deferredWakes = new List<Component>();

        /// <summary>
        /// While the returned scope is open, components added or activated get no Awake or OnEnable yet: they get them, in
        /// order, when it closes, after their fields are set, as objects loaded with a scene do in Unity.
        /// </summary>
        public static IDisposable BuildScope() => new WakeScope();

        private sealed class WakeScope : IDisposable
        {
            private bool disposed;
            public WakeScope() { buildDepth++; }
            public void Dispose()
            {
                if (disposed) return;
                disposed = true;
                if (--buildDepth > 0) return;
                var batch = deferredWakes.ToArray();
                deferredWakes.Clear();
                foreach (var c in batch)
                    if (!c.isDestroyed && !c.awoken && c.gameObject.activeInHierarchy) Wake(c);
            }
        }

        internal static void ComponentAdded(Component c)
        {
            if (!c.gameObject.activeInHierarchy) return;
            if (buildDepth > 0) { deferredWakes.Add(c); return; }
            Wake(c);
        }

        private static void Wake(Component c)
        {
            if (c.isDestroyed) return;
            if (!c.awoken)
            {
                c.awoken = true;
                SendMessage(c, "Awake", null, false);
            }
            if (IsRunning(c)) Enable(c);
        }

        private static void Enable(Component c)
        {
            SendMessage(c, "OnEnable", null, false);
            if (!c.started && !pendingStart.Contains(c)) pendingStart.Add(c);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool nowActive)
        {
            var affected = new List<GameObject>();
            CollectActivationChanged(go, affected);
            foreach (var g in affected)
            {
                foreach (var c in g.components.ToArray())
                {
                    if (c.isDestroyed) continue;
                    if (nowActive)
                    {
                        if (!g.activeInHierarchy) continue;
                        if (buildDepth > 0 && !c.awoken) { if (!deferredWakes.Contains(c)) deferredWakes.Add(c); }
                        else Wake(c);
                    }
                    else
                    {
                        if (c.awoken && (!(c is Behaviour b) || b.enabled)) SendMessage(c, "OnDisable", null, false);
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    }
                }
            }
        }

        private static void CollectActivationChanged(GameObject go, List<GameObject> affected)
        {
            affected.Add(go);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) CollectActivationChanged(child.gameObject, affected);
        }

        internal static void BehaviourEnabledChanged(Behaviour b, bool enabled)
        {
            if (!b.awoken || !b.gameObject.activeInHierarchy) return;
            if (enabled) Enable(b);
            else SendMessage(b, "OnDisable", null, false);
        }

        #endregion

        #region Messages

        internal static MethodInfo FindMessage(Type type, string name, int argCount)
        {
            if (!messageCache.TryGetValue((type, name), out var methods))
            {
                methods = new MethodInfo[2];
                for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition) continue;
                        int count = m.GetParameters().Length;
                        if (count <= 1 && methods[count] == null) methods[count] = m;
                    }
                }
                messageCache[(type, name)] = methods;
            }
            if (argCount == 1) return methods[1] ?? methods[0];
            return methods[0];
        }

        /// <summary>Calls a Unity message on the object if its type declares it (private and inherited ones too). Returns whether it did.</summary>
        internal static bool SendMessage(object target, string name, object arg, bool withArg)
        {
            MethodInfo method = FindMessage(target.GetType(), name, withArg ? 1 : 0);
            if (method == null) return false;
            var parameters = method.GetParameters();
            object[] args = null;
            if (parameters.Length == 1)
            {
                if (arg != null && !parameters[0].ParameterType.IsInstanceOfType(arg)) return false;
                args = new[] { arg };
            }
            Invoke(target, method, args);
            return true;
        }

        private static void Invoke(object target, MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(target, args);
                // Any message that returns an IEnumerator is started as a coroutine here,
                // including Awake and Update, which Unity does not run as coroutines.
                if (result is IEnumerator routine && target is MonoBehaviour mb && mb.gameObject.activeInHierarchy)
                    StartCoroutine(mb, routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        private static void Broadcast(string message, bool needsStart)
        {
            foreach (var c in components.ToArray())
            {
                if (!IsRunning(c) || (needsStart && !c.started) || !c.awoken) continue;
                SendMessage(c, message, null, false);
            }
        }

        private static void RunPendingStarts()
        {
            while (pendingStart.Count > 0)
            {
                var batch = pendingStart.ToArray();
                pendingStart.Clear();
                foreach (var c in batch)
                {
                    if (c.started || c.isDestroyed) continue;
                    if (!IsRunning(c))
                    {
                        if (!c.isDestroyed && c.gameObject != null && !c.gameObject.isDestroyed) deferredStarts.Add(c);
                        continue;
                    }
                    c.started = true;
                    SendMessage(c, "Start", null, false);
                }
            }
            foreach (var c in deferredStarts) if (!c.started && !c.isDestroyed) pendingStart.Add(c);
            deferredStarts.Clear();
        }

        private static readonly List<Component> deferredStarts = new List<Component>();

        #endregion

        #region Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine routine)
        {
            if (routine != null && routine.owner == owner) Finish(routine);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && co.root == routine) Finish(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner && co.root.GetType().Name.StartsWith("<" + methodName + ">")) Finish(co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.ToArray())
                if (co.owner == owner) Finish(co);
        }

        private static void Finish(Coroutine co)
        {
            co.finished = true;
            co.stack.Clear();
            coroutines.Remove(co);
        }

        private static void Advance(Coroutine co)
        {
            while (!co.finished)
            {
                if (co.stack.Count == 0) { Finish(co); return; }
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finish(co);
                    return;
                }
                if (co.finished) return;
                if (!moved)
                {
                    co.stack.Pop();
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested && !(current is Coroutine))
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitFor = current;
                co.yieldFrame = Time.frameCount;
                co.resumeTime = current is WaitForSeconds wfs ? Time.time + wfs.seconds : 0f;
                return;
            }
        }

        private enum ResumePoint { Update, FixedUpdate, EndOfFrame }

        private static void ResumeCoroutines(ResumePoint point)
        {
            foreach (var co in coroutines.ToArray())
            {
                if (co.finished) continue;
                if (co.owner == null || co.owner.isDestroyed || !co.owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                object w = co.waitFor;
                bool ready;
                switch (point)
                {
                    case ResumePoint.FixedUpdate:
                        ready = w is WaitForFixedUpdate;
                        break;
                    case ResumePoint.EndOfFrame:
                        ready = w is WaitForEndOfFrame;
                        break;
                    default:
                        if (w is WaitForFixedUpdate || w is WaitForEndOfFrame) ready = false;
                        else if (Time.frameCount <= co.yieldFrame) ready = false;
                        else if (w is WaitForSeconds) ready = Time.time >= co.resumeTime;
                        else if (w is YieldInstruction yi) ready = !yi.KeepWaiting;
                        else ready = true;
                        break;
                }
                if (ready) Advance(co);
            }
        }

        #endregion

        #region Invoke

        private sealed class PendingInvoke
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        internal static void Invoke(MonoBehaviour target, string methodName, float time, float repeat)
        {
            invokes.Add(new PendingInvoke { target = target, method = methodName, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string methodName)
            => invokes.RemoveAll(i => i.target == target && (methodName == null || i.method == methodName));

        internal static bool IsInvoking(MonoBehaviour target, string methodName)
            => invokes.Any(i => i.target == target && (methodName == null || i.method == methodName));

        private static void RunInvokes()
        {
            foreach (var inv in invokes.ToArray())
            {
                if (inv.target == null) { invokes.Remove(inv); continue; }
                if (Time.time < inv.time || !inv.target.gameObject.activeInHierarchy) continue;
                if (inv.repeat > 0f) inv.time += inv.repeat;
                else invokes.Remove(inv);
                SendMessage(inv.target, inv.method, null, false);
            }
        }

        #endregion

        #region Destroy

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            float at = Time.time + Math.Max(0f, delay);
            if (obj.destroyAt < 0f || at < obj.destroyAt) obj.destroyAt = at;
            if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        private static void ProcessDestroys()
        {
            foreach (var obj in pendingDestroy.ToArray())
            {
                if (obj.isDestroyed) { pendingDestroy.Remove(obj); continue; }
                if (obj.destroyAt > Time.time) continue;
                pendingDestroy.Remove(obj);
                DestroyNow(obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.isDestroyed) return;
            pendingDestroy.Remove(obj);
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    DestroyComponent(c, true);
                    break;
                case ScriptableObject so:
                    SendMessage(so, "OnDisable", null, false);
                    SendMessage(so, "OnDestroy", null, false);
                    obj.isDestroyed = true;
                    scriptableObjects.Remove(so);
                    break;
                default:
                    obj.isDestroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            CollectHierarchy(go, all);
            foreach (var g in all)
                if (g.activeInHierarchy)
                    foreach (var c in g.components.ToArray())
                        if (c.awoken && !c.isDestroyed && (!(c is Behaviour b) || b.enabled)) SendMessage(c, "OnDisable", null, false);
            foreach (var g in all)
                foreach (var c in g.components.ToArray())
                    DestroyComponent(c, false);
            var parent = go.transform.parent;
            if (parent != null) parent.children.Remove(go.transform);
            else RemoveRoot(go);
            foreach (var g in all)
            {
                g.isDestroyed = true;
                gameObjects.Remove(g);
            }
        }

        private static void CollectHierarchy(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children) CollectHierarchy(child.gameObject, all);
        }

        private static void DestroyComponent(Component c, bool sendDisable)
        {
            if (c.isDestroyed) return;
            if (sendDisable && c.awoken && IsRunning(c)) SendMessage(c, "OnDisable", null, false);
            if (c is MonoBehaviour mb)
            {
                StopAllCoroutines(mb);
                CancelInvoke(mb, null);
            }
            if (c.awoken) SendMessage(c, "OnDestroy", null, false);
            c.isDestroyed = true;
            if (!(c is Transform)) c.gameObject.components.Remove(c);
            components.Remove(c);
            pendingStart.Remove(c);
        }

        #endregion

        #region Frame loop

        /// <summary>Runs one frame of <paramref name="deltaTime"/> seconds (unscaled).</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.BeginFrame(deltaTime);
            SceneManager.ProcessLoads();

            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                RunPendingStarts();
                Broadcast("FixedUpdate", true);
                foreach (var hook in FixedStepHooks.ToArray()) hook();
                ResumeCoroutines(ResumePoint.FixedUpdate);
                Time.inFixedTimeStep = false;
            }

            RunPendingStarts();
            Broadcast("Update", true);
            RunInvokes();
            ResumeCoroutines(ResumePoint.Update);
            foreach (var hook in UpdateHooks.ToArray()) hook();
            foreach (var hook in AnimationHooks.ToArray()) hook();
            Broadcast("LateUpdate", true);
            foreach (var hook in LateUpdateHooks.ToArray()) hook();
            ResumeCoroutines(ResumePoint.EndOfFrame);
            ProcessDestroys();
            Input.EndFrame();
        }

        /// <summary>Sends OnApplicationPause to every active component, as Unity does when the app goes to the background and back.</summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (var c in components.ToArray())
                if (!c.isDestroyed && c.awoken && c.gameObject.activeInHierarchy) SendMessage(c, "OnApplicationPause", paused, true);
        }

        /// <summary>Runs frames until <paramref name="seconds"/> of unscaled time have passed.</summary>
        public static void Run(float seconds, float deltaTime = 1f / 60f)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds / deltaTime));
            for (int i = 0; i < frames; i++) Step(deltaTime);
        }

        /// <summary>Runs frames until the condition holds or the time runs out; returns whether it held.</summary>
        public static bool RunUntil(Func<bool> condition, float maxSeconds = 30f, float deltaTime = 1f / 60f)
        {
            int frames = (int)Math.Round(maxSeconds / deltaTime);
            for (int i = 0; i < frames; i++)
            {
                if (condition()) return true;
                Step(deltaTime);
            }
            return condition();
        }

        /// <summary>Destroys every object and restores time, input, scenes and the other stand-ins to their start.</summary>
        public static void Reset()
        {
            foreach (var go in gameObjects.ToArray()) go.isDestroyed = true;
            foreach (var c in components.ToArray()) c.isDestroyed = true;
            foreach (var so in scriptableObjects.ToArray()) so.isDestroyed = true;
            gameObjects.Clear();
            components.Clear();
            scriptableObjects.Clear();
            pendingStart.Clear();
            deferredStarts.Clear();
            coroutines.Clear();
            invokes.Clear();
            pendingDestroy.Clear();
            deferredWakes.Clear();
            buildDepth = 0;
            creatingAssets = 0;
            fixedAccumulator = 0f;
            Time.ResetClock();
            Input.ResetState();
            SceneManager.ResetScenes();
            Random.InitState(0);
            foreach (var hook in ResetHooks.ToArray()) hook();
        }

        #endregion
    }
}
