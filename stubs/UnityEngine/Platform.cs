// Stand-in for Unity's Application, PlayerPrefs, Resources, WWW, TextAsset, SystemInfo, Screen, Handheld and LayerMask.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown,
        Hungarian = Hugarian,
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public static class Application
    {
        private static string persistentPath;

        /// <summary>Stand-in: the folder of BELTENIX_DATA, else a folder under the temp directory.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                {
                    persistentPath = Environment.GetEnvironmentVariable("BELTENIX_DATA");
                    if (string.IsNullOrEmpty(persistentPath)) persistentPath = Path.Combine(Path.GetTempPath(), "beltenix-data");
                    Directory.CreateDirectory(persistentPath);
                }
                return persistentPath;
            }
            set
            {
                // Unity's property is read-only. Setting it here also creates the folder and
                // reloads PlayerPrefs from the new folder's file.
                persistentPath = value;
                Directory.CreateDirectory(value);
                PlayerPrefs.Reload();
            }
        }

        /// <summary>Stand-in: the game's StreamingAssets folder beside the program.</summary>
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");

        public static string dataPath => AppContext.BaseDirectory;
        /// <summary>
        /// Fixed answers, whatever the host runs on: always playing, never the editor or a mobile
        /// device, a Linux player of version 1.0. Unity reports the real ones.
        /// </summary>
        public static bool isPlaying => true;
        public static bool isEditor => false;
        public static bool isMobilePlatform => false;
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static string version => "1.0";
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Stand-in: the language the host or a test sets (Unity reads it from the device).</summary>
        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        /// <summary>Stand-in: true once the game asked to quit; the host stops then.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Stand-in: the URLs the game asked to open.</summary>
        public static readonly List<string> OpenedUrls = new List<string>();

        public static event Action<string, string, LogType> logMessageReceived;

        public static void Quit()
        {
            QuitRequested = true;
            Debug.Log("Application.Quit");
        }

        public static void OpenURL(string url) => OpenedUrls.Add(url);

        /// <summary>
        /// The stack trace argument is always empty here, where Unity passes the trace of the
        /// logging call.
        /// </summary>
        internal static void Notify(string message, LogType type) => logMessageReceived?.Invoke(message, "", type);
    }

    /// <summary>Real player preferences, kept in a file in the persistent data folder.</summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;

        private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

        private static Dictionary<string, string> Values
        {
            get
            {
                if (values == null) Reload();
                return values;
            }
        }

        internal static void Reload()
        {
            values = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return;
            foreach (var line in File.ReadAllLines(FilePath))
            {
                int tab = line.IndexOf('\t');
                if (tab > 0) values[Unescape(line.Substring(0, tab))] = Unescape(line.Substring(tab + 1));
            }
        }

        private static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r");

        private static string Unescape(string s)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == '\\' && i + 1 < s.Length)
                {
                    char c = s[++i];
                    sb.Append(c == 't' ? '\t' : c == 'n' ? '\n' : c == 'r' ? '\r' : c);
                }
                else sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.Select(kv => Escape(kv.Key) + "\t" + Escape(kv.Value)));
        }

        private static void Set(string key, string value)
        {
            // Every change is written to the file at once, while Unity keeps changes in memory
            // until Save or quit.
            Values[key] = value;
            Save();
        }

        public static void SetInt(string key, int value) => Set(key, "i" + value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Set(key, "f" + value.ToString("R", CultureInfo.InvariantCulture));
        public static void SetString(string key, string value) => Set(key, "s" + value);

        public static int GetInt(string key, int defaultValue = 0)
            => Values.TryGetValue(key, out var v) && v.StartsWith("i") ? int.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;

        public static float GetFloat(string key, float defaultValue = 0f)
            => Values.TryGetValue(key, out var v) && v.StartsWith("f") ? float.Parse(v.Substring(1), CultureInfo.InvariantCulture) : defaultValue;

        public static string GetString(string key, string defaultValue = "")
            => Values.TryGetValue(key, out var v) && v.StartsWith("s") ? v.Substring(1) : defaultValue;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) Save();
        }

        public static void DeleteAll()
        {
            Values.Clear();
            Save();
        }
    }

    public class TextAsset : Object
    {
        private readonly byte[] data;

        public TextAsset() : this("") { }

        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }

        /// <summary>Stand-in: an asset holding these bytes (Unity's .bytes files).</summary>
        public TextAsset(byte[] bytes) { data = bytes ?? new byte[0]; }

        public string text => Encoding.UTF8.GetString(data);
        public byte[] bytes => data;
        public override string ToString() => text;
    }

    /// <summary>
    /// Assets registered by path (by the host or a test), and text or bytes from files under the game's Resources folder.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, List<Object>> registered = new Dictionary<string, List<Object>>();

        /// <summary>Stand-in: the game's Resources folder beside the program.</summary>
        public static string RootPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>Stand-in: makes an asset loadable under a path (without extension), as a file under Resources/ would be.</summary>
        public static void Register(string path, Object asset)
        {
            if (!registered.TryGetValue(path, out var list)) registered[path] = list = new List<Object>();
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileName(path);
            list.Remove(asset);
            list.Insert(0, asset);
        }

        /// <summary>Stand-in: forgets every registered asset.</summary>
        public static void Clear() => registered.Clear();

        private static Object Find(string path, Type type)
        {
            if (registered.TryGetValue(path, out var list))
            {
                foreach (var asset in list)
                {
                    if (asset == null) continue;
                    if (type.IsInstanceOfType(asset)) return asset;
                    if (asset is GameObject go && typeof(Component).IsAssignableFrom(type))
                    {
                        var c = go.GetComponent(type);
                        if (c != null) return c;
                    }
                }
            }
            // Files under RootPath load only as TextAsset or Object, so a texture or prefab path
            // finds nothing unless registered. Unity imports those types from the folder.
            if (type == typeof(TextAsset) || type == typeof(Object))
            {
                string file = FindFile(path);
                if (file != null)
                {
                    return new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
                }
            }
            return null;
        }

        private static string FindFile(string path)
        {
            string full = Path.Combine(RootPath, path.Replace('/', Path.DirectorySeparatorChar));
            string dir = Path.GetDirectoryName(full);
            if (dir == null || !Directory.Exists(dir)) return null;
            string name = Path.GetFileName(full);
            return Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileName(f) == name || Path.GetFileNameWithoutExtension(f) == name);
        }

        public static Object Load(string path) => Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Find(path, typeof(T)) as T;

        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = path.TrimEnd('/');
            var found = new List<Object>();
            // Only registered assets are listed, in ordinal path order. Files under RootPath are
            // never included, unlike Unity, which loads every asset in the folder.
            foreach (var pair in registered.OrderBy(p => p.Key, StringComparer.Ordinal))
            {
                if (prefix.Length > 0 && pair.Key != prefix && !pair.Key.StartsWith(prefix + "/")) continue;
                var asset = Find(pair.Key, systemTypeInstance);
                if (asset != null) found.Add(asset);
            }
            return found.ToArray();
        }

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Find(path, type) };
            // Loads at once and returns a finished request, where Unity completes the load over
            // later frames.
            request.Complete();
            return request;
        }

        public static T GetBuiltinResource<T>(string path) where T : Object
        {
            // Gives a new blank instance named after the path, not one of Unity's built-in assets.
            var asset = (T)Activator.CreateInstance(typeof(T), true);
            asset.name = Path.GetFileNameWithoutExtension(path);
            return asset;
        }

        /// <summary>
        /// Does nothing here; Unity frees the asset's memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets() => AsyncOperation.Done();
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    /// <summary>Reads file:// URLs at once; every other URL fails, as there is no network.</summary>
    public class WWW : IDisposable
    {
        private readonly byte[] data;

        public WWW(string url)
        {
            this.url = url;
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                    data = File.ReadAllBytes(new Uri(url).LocalPath);
                else if (File.Exists(url))
                    data = File.ReadAllBytes(url);
                else
                    error = "Cannot connect to destination host";
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public string url { get; }
        public bool isDone => true;
        public float progress => 1f;
        public string error { get; }
        public byte[] bytes => data ?? new byte[0];
        public string text => data == null ? "" : Encoding.UTF8.GetString(data);
        public void Dispose() { }

        /// <summary>
        /// Spaces become %20 here, where Unity's EscapeURL writes them as +.
        /// </summary>
        public static string EscapeURL(string s) => Uri.EscapeDataString(s);
    }

    public static class SystemInfo
    {
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// A fixed identifier, model and memory size, the same on every machine, where Unity
        /// reports the device's own.
        /// </summary>
        public static string deviceUniqueIdentifier => "stand-in-device";
        public static string deviceModel => "stand-in";
        public static int systemMemorySize => 4096;
        public static string operatingSystem => Environment.OSVersion.ToString();
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5,
        Landscape = 3,
    }

    /// <summary>A 1920 x 1080 landscape screen; the host or a test may change it.</summary>
    public static class Screen
    {
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
        public static float dpi { get; set; } = 326f;
        public static bool fullScreen { get; set; } = true;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; }
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; fullScreen = full; }
    }

    public enum FullScreenMovieControlMode
    {
        Full = 0,
        Minimal = 1,
        CancelOnInput = 2,
        Hidden = 3,
    }

    public enum FullScreenMovieScalingMode
    {
        None = 0,
        AspectFit = 1,
        AspectFill = 2,
        Fill = 3,
    }

    /// <summary>A device stand-in: movies and vibrations are recorded, not played.</summary>
    public static class Handheld
    {
        public static readonly List<string> PlayedMovies = new List<string>();
        public static int VibrationCount { get; set; }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            PlayedMovies.Add(path);
            return true;
        }

        public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode)
            => PlayFullScreenMovie(path, bgColor, controlMode, FullScreenMovieScalingMode.AspectFit);

        public static void Vibrate() => VibrationCount++;
    }

    [Serializable]
    public struct LayerMask
    {
        /// <summary>The layers of the game's project settings, by the names its code uses.</summary>
        private static readonly string[] names =
        {
            "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "HeroTrigger", "CharacterTrigger", "EnemiesSolid", "Props", "HeroObstacles", "Obstacles", "Projectiles", "PickupCollider",
            "Thrown", "DrivingProps", "Hero", "Enemies", "", "", "", "",
            "", "", "", "", "", "", "", "Hazard",
        };

        private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName) => string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);

        public static string LayerToName(int layer) => layer >= 0 && layer < names.Length ? names[layer] : "";

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }
}
