// Stand-in for Unity's SceneManager, Scene and AsyncOperation: a scene is a named set of root objects, built by the builder the host registers for its name.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private bool allowActivation = true;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        /// <summary>
        /// The priority is stored but never read, so queued asynchronous loads always run in the
        /// order they were queued, whereas Unity uses priority to order pending operations.
        /// </summary>
        public int priority { get; set; }

        public bool allowSceneActivation
        {
            get => allowActivation;
            set => allowActivation = value;
        }

        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            isDone = true;
            progress = 1f;
            completed?.Invoke(this);
        }

        internal override bool KeepWaiting => !isDone;

        internal static AsyncOperation Done()
        {
            var op = new AsyncOperation();
            op.Complete();
            return op;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    internal sealed class SceneData
    {
        private static int nextHandle;
        public readonly int handle = ++nextHandle;
        public string name;
        public int buildIndex = -1;
        public bool isLoaded;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene : IEquatable<Scene>
    {
        internal readonly SceneData data;

        internal Scene(SceneData data) { this.data = data; }

        public string name => data?.name;
        /// <summary>
        /// The path is always built from a fixed Assets/Scenes folder and the scene name, whereas
        /// Unity returns the scene asset's real path.
        /// </summary>
        public string path => data != null ? "Assets/Scenes/" + data.name + ".unity" : null;
        public int buildIndex => data?.buildIndex ?? -1;
        public bool isLoaded => data != null && data.isLoaded;
        public int handle => data?.handle ?? 0;
        public int rootCount => data?.roots.Count(r => !r.isDestroyed) ?? 0;
        public bool IsValid() => data != null;
        public GameObject[] GetRootGameObjects() => data?.roots.Where(r => !r.isDestroyed).ToArray() ?? new GameObject[0];
        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            rootGameObjects.AddRange(GetRootGameObjects());
        }

        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public bool Equals(Scene other) => data == other.data;
        public override bool Equals(object other) => other is Scene s && Equals(s);
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        private static readonly List<string> buildScenes = new List<string>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> queue = new List<(string, LoadSceneMode, AsyncOperation)>();
        private static SceneData active;
        private static SceneData building;
        private static SceneData dontDestroyOnLoad;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        #region Stand-in set-up (not Unity API)

        /// <summary>Stand-in: registers the code that builds the named scene's objects when it loads.</summary>
        public static void RegisterScene(string name, Action builder) { builders[name] = builder; }

        /// <summary>Stand-in: the scenes of the build settings, in build index order.</summary>
        public static void SetBuildScenes(params string[] names)
        {
            buildScenes.Clear();
            buildScenes.AddRange(names);
        }

        /// <summary>Stand-in: loads a scene at once, outside the frame loop (the host's first scene, tests).</summary>
        public static Scene LoadSceneNow(string name, LoadSceneMode mode = LoadSceneMode.Single) => new Scene(Activate(name, mode));

        internal static void ResetScenes()
        {
            loaded.Clear();
            queue.Clear();
            active = null;
            building = null;
            dontDestroyOnLoad = null;
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }

        #endregion

        internal static SceneData SceneForNewObjects
        {
            get
            {
                if (building != null) return building;
                if (active == null)
                {
                    active = new SceneData { name = "Untitled", isLoaded = true };
                    loaded.Add(active);
                }
                return active;
            }
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (root.isAsset) return;
            if (dontDestroyOnLoad == null) dontDestroyOnLoad = new SceneData { name = "DontDestroyOnLoad", isLoaded = true };
            if (root.sceneData == dontDestroyOnLoad) return;
            Engine.RemoveRoot(root);
            Engine.SetSceneRecursive(root, dontDestroyOnLoad, false);
            Engine.AddRoot(root, dontDestroyOnLoad);
        }

        public static int sceneCount => loaded.Count;
        public static int sceneCountInBuildSettings => buildScenes.Count;

        public static Scene GetActiveScene() => new Scene(active);

        public static bool SetActiveScene(Scene scene)
        {
            if (scene.data == null || !scene.data.isLoaded) return false;
            var previous = active;
            active = scene.data;
            activeSceneChanged?.Invoke(new Scene(previous), scene);
            return true;
        }

        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);

        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));

        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(loaded.FirstOrDefault(s => s.buildIndex == buildIndex));

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null || scene.data == null) return;
            Engine.RemoveRoot(go);
            Engine.SetSceneRecursive(go, scene.data, false);
            Engine.AddRoot(go, scene.data);
        }

        private static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= buildScenes.Count) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it is not in the build settings");
            return buildScenes[buildIndex];
        }

        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        /// <summary>As in Unity, the load completes at the start of the next frame.</summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // Any name is queued without checking the build settings, whereas Unity refuses to
            // load a scene that is not in them; here a name with no registered builder loads as an
            // empty scene.
            queue.Insert(0, (sceneName, mode, null));
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            queue.Add((sceneName, mode, op));
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));

        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            // The scene is unloaded at once and an already finished operation is returned, whereas
            // Unity unloads over later frames; the last loaded scene is not protected here either,
            // though Unity refuses to unload it.
            if (scene.data == null || !scene.data.isLoaded) return null;
            Unload(scene.data);
            return AsyncOperation.Done();
        }

        [Obsolete("Use SceneManager.UnloadSceneAsync.")]
        public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;

        /// <summary>Runs at the start of each frame: synchronous loads, then the first queued asynchronous one (a held activation blocks those behind it).</summary>
        internal static void ProcessLoads()
        {
            while (queue.Count > 0 && queue[0].op == null)
            {
                var (name, mode, _) = queue[0];
                queue.RemoveAt(0);
                Activate(name, mode);
            }
            if (queue.Count == 0) return;
            var head = queue[0];
            head.op.progress = 0.9f;
            if (!head.op.allowSceneActivation) return;
            queue.RemoveAt(0);
            Activate(head.name, head.mode);
            head.op.Complete();
        }

        private static SceneData Activate(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (var scene in loaded.ToArray()) Unload(scene);
            var data = new SceneData { name = name, buildIndex = buildScenes.IndexOf(name), isLoaded = true };
            loaded.Add(data);
            if (mode == LoadSceneMode.Single || active == null)
            {
                var previous = active;
                active = data;
                activeSceneChanged?.Invoke(new Scene(previous), new Scene(data));
            }
            Time.levelLoadTime = Time.time;
            if (builders.TryGetValue(name, out var builder))
            {
                var outer = building;
                building = data;
                try
                {
                    using (Engine.BuildScope()) builder();
                }
                finally
                {
                    building = outer;
                }
            }
            sceneLoaded?.Invoke(new Scene(data), mode);
            return data;
        }

        private static void Unload(SceneData scene)
        {
            foreach (var root in scene.roots.ToArray()) Engine.DestroyNow(root);
            scene.roots.Clear();
            scene.isLoaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(scene));
        }
    }
}
