/*
 * Fills the sibling Text component from a localization key and restyles its font, boldness and
 * outline for the loaded language. Awake caches the Text, its editor-assigned font and any Outline
 * distance, then subscribes Localize to the language-change event, which OnDestroy removes again.
 * Localize runs on enable, on every language change and whenever Key is assigned. For a string
 * with no spaces it also starts a check one frame later that lowers the best-fit maximum size if
 * the string wrapped.
 */
using UnityEngine;
using System.Collections;

using UnityEngine.UI;
using SmartLocalization;
using UnityEngine.Serialization;
using System.Globalization;

[DisallowMultipleComponent()]
[RequireComponent(typeof(Text))]
public class LocalizeText : MonoBehaviour
{
    public bool ForceSafeFont = false;
    public bool ForceBold = false;
    public bool ForceNoBold = false;
    [FormerlySerializedAs("Key")] [SerializeField] private string key;
    /// <summary>
    /// Assigning Key re-localizes at once, but before Awake has cached the Text, or outside play
    /// mode, Localize does nothing.
    /// </summary>
    public string Key { get { return this.key; } set { this.key = value; this.Localize(); } }

    private Text text;
    private Font defaultFont;
    private Outline outline;
    private Vector2 defaultOutlineDistance;

    void Awake()
    {
        this.text = this.GetComponent<Text>();
        // This is cached before Localize ever swaps the font, so the font-name checks and the
        // restore for "en" always refer to the font set on the component.
        this.defaultFont = this.text.font;

        this.outline = this.GetComponent<Outline>();
        if (this.outline != null)
        {
            this.defaultOutlineDistance = this.outline.effectDistance;
        }

        LanguageManager.Instance.OnChangeLanguage += this.Localize;
    }

    void OnEnable()
    {
        this.Localize();
    }

    void OnDestroy()
    {
        LanguageManager.Instance.OnChangeLanguage -= this.Localize;
    }

    void Localize(LanguageManager languageManager = null)
    {
        if (Application.isPlaying && this.text != null)
        {
            this.text.text = Language.GetString(this.Key);

            if ((this.defaultFont.name == "BulletproofBB"))
            {
                if (LanguageManager.Instance.LoadedLanguage == "tr")
                {
                    // Turkish casing maps the dotted i to İ rather than to plain I.
                    this.text.text = this.text.text.ToUpper(new CultureInfo("tr-TR"));
                }
                else
                {
                    this.text.text = this.text.text.ToUpperInvariant();
                }
            }

            // English without ForceSafeFont restores the cached font, normal style and full
            // outline distance.
            if (LanguageManager.Instance.LoadedLanguage == "en" && this.ForceSafeFont == false)
            {
                this.text.font = this.defaultFont;
                this.text.fontStyle = FontStyle.Normal;
                if (this.outline != null)
                {
                    this.outline.effectDistance = this.defaultOutlineDistance;
                }
            }
            else
            {
                // Kimberley is kept only for these languages; for any other language, or when
                // ForceSafeFont is set, the built-in Arial font is used.
                if (this.defaultFont.name == "Kimberley" && 
                    (LanguageManager.Instance.LoadedLanguage == "en"
                     || LanguageManager.Instance.LoadedLanguage == "fr"
                     || LanguageManager.Instance.LoadedLanguage == "es"
                     || LanguageManager.Instance.LoadedLanguage == "it"
                     || LanguageManager.Instance.LoadedLanguage == "pt"
                     || LanguageManager.Instance.LoadedLanguage == "tr"
                     ))
                {
                    this.text.font = this.defaultFont;
                }
                else
                {
                    this.text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
                }

                // ForceNoBold and the Kimberley and Lakefont fonts always give Normal; ko, ja and
                // zh-CHS give Normal unless ForceBold is set; anything else is Bold, so "de" with
                // no flags is Bold, and "ja" with ForceBold is Bold.
                if ((LanguageManager.Instance.LoadedLanguage == "ko" && !this.ForceBold) ||
                    (LanguageManager.Instance.LoadedLanguage == "ja" && !this.ForceBold) ||
                    (LanguageManager.Instance.LoadedLanguage == "zh-CHS" && !this.ForceBold) ||
                    (this.ForceNoBold || this.defaultFont.name == "Kimberley" || this.defaultFont.name == "Lakefont"))
                {
                    this.text.fontStyle = FontStyle.Normal;
                }
                else
                {
                    this.text.fontStyle = FontStyle.Bold;
                }

                if (this.outline != null)
                {
                    // The distance is always halved from the cached default, not the current
                    // value, so repeated calls don't keep shrinking it: (2,2) becomes (1,1).
                    this.outline.effectDistance = this.defaultOutlineDistance / 2f;
                }
            }

            // Coroutines can only be started on an active object, and only strings without spaces
            // are checked.
            if (this.text.gameObject.activeInHierarchy && this.text.text.Contains(" ") == false)
            {
                this.StartCoroutine(this.CheckSingleLineOverflow());
            }
        }
    }

    IEnumerator CheckSingleLineOverflow()
    {
        // Waiting a frame lets the text generator lay out the new string before lineCount is read.
        yield return null;

        if (this.text.cachedTextGenerator.lineCount > 1)
        {
            // Each wrapping run lowers the size by 2 again, so repeated localizations keep
            // shrinking it.
            this.text.resizeTextMaxSize -= 2;
        }
    }
}
