// Stand-in for the SmartLocalization plug-in: a language manager reading each language's strings from a plain text file.
//
// Data format (shipped with the game under its Resources folder, read through Resources.Load<TextAsset>):
//   Languages/AvailableCultures   one language code a line (e.g. "en", "fr", "zh-CHS"); blank lines and lines starting with # are skipped.
//                                 The default language, loaded when the manager starts, is "en" if listed, else the first code.
//   Languages/Language.<code>     UTF-8 text, one string a line as key=value (split at the first '='; the key is trimmed, the value kept
//                                 as written). The two characters \n in a value stand for a line break. Blank lines and lines
//                                 starting with # are skipped. A later line with the same key replaces the earlier one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SmartLocalization
{
    public delegate void ChangeLanguageEventHandler(LanguageManager thisLanguageManager);

    public class LanguageManager : MonoBehaviour
    {
        private const string CulturesPath = "Languages/AvailableCultures";
        private const string LanguagePathPrefix = "Languages/Language.";
        private const string DefaultLanguage = "en";

        private static LanguageManager instance;

        /// <summary>Raised after a language has been loaded by ChangeLanguage.</summary>
        public ChangeLanguageEventHandler OnChangeLanguage;

        [NonSerialized] private readonly List<string> supportedLanguages = new List<string>();
        [NonSerialized] private Dictionary<string, string> texts = new Dictionary<string, string>();
        [NonSerialized] private string loadedLanguage = "";

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Engine.ResetHooks.Add(() => instance = null);
        }

        /// <summary>The manager; one is created on a new GameObject, kept across loads, if none exists yet.</summary>
        public static LanguageManager Instance
        {
            get
            {
                if (instance == null)
                {
                    var created = new GameObject("LanguageManager").AddComponent<LanguageManager>();
                    if (instance == null) instance = created; // its Awake is deferred inside a build scope
                }
                return instance;
            }
        }

        /// <summary>The code of the language whose strings are loaded ("" before any).</summary>
        public string LoadedLanguage => loadedLanguage;

        private void Awake()
        {
            if (instance != null && instance != this)
            {
                Destroy(this);
                return;
            }
            instance = this;
            DontDestroyOnLoad(gameObject);
            ReadSupportedLanguages();
            if (supportedLanguages.Count > 0)
                LoadLanguage(supportedLanguages.Contains(DefaultLanguage) ? DefaultLanguage : supportedLanguages[0]);
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(instance, this)) instance = null;
        }

        public bool IsLanguageSupported(string languageCode)
            => languageCode != null && supportedLanguages.Contains(languageCode);

        /// <summary>Loads the language's strings and raises OnChangeLanguage. An unsupported code or a missing file keeps the current language.</summary>
        public void ChangeLanguage(string languageCode)
        {
            if (!IsLanguageSupported(languageCode))
            {
                Debug.LogError("LanguageManager: language \"" + languageCode + "\" is not supported.");
                return;
            }
            if (!LoadLanguage(languageCode)) return;
            OnChangeLanguage?.Invoke(this);
        }

        /// <summary>The loaded language's string for the key, or null if it has none.</summary>
        public string GetTextValue(string key)
            => key != null && texts.TryGetValue(key, out var value) ? value : null;

        private void ReadSupportedLanguages()
        {
            supportedLanguages.Clear();
            var asset = Resources.Load<TextAsset>(CulturesPath);
            if (asset == null)
            {
                Debug.LogError("LanguageManager: no " + CulturesPath + " file.");
                return;
            }
            foreach (string line in Lines(asset.text))
            {
                string code = line.Trim();
                if (code.Length > 0 && !supportedLanguages.Contains(code)) supportedLanguages.Add(code);
            }
        }

        private bool LoadLanguage(string languageCode)
        {
            var asset = Resources.Load<TextAsset>(LanguagePathPrefix + languageCode);
            if (asset == null)
            {
                Debug.LogError("LanguageManager: no " + LanguagePathPrefix + languageCode + " file.");
                return false;
            }
            var loaded = new Dictionary<string, string>();
            foreach (string line in Lines(asset.text))
            {
                int split = line.IndexOf('=');
                if (split <= 0) continue;
                string key = line.Substring(0, split).Trim();
                if (key.Length > 0) loaded[key] = line.Substring(split + 1).Replace("\\n", "\n");
            }
            texts = loaded;
            loadedLanguage = languageCode;
            return true;
        }

        /// <summary>The lines of a file, without a byte-order mark, line ends, blank lines or # comments.</summary>
        private static IEnumerable<string> Lines(string text)
        {
            foreach (string raw in text.TrimStart('\uFEFF').Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                yield return line;
            }
        }
    }
}
