/*
 * Loads the item database at startup, picks the active language, and keeps this object alive
 * across scene loads. On a first launch or when no code is saved, it tries the system language;
 * otherwise it tries the saved code. In both cases it falls back to the default code when the
 * language is unsupported, then writes the loaded language back to the settings.
 */
using BELTENIX;
using BELTENIX.Items;
using BELTENIX.Saves;
using SmartLocalization;
using UnityEngine;

public class LanguageLoader : MonoBehaviour
{
    public const string LANGUAGE_CODE_DEFAULT = "en";

    protected void Awake()
    {
        ItemDatabase.ReadDatabase();
        // An empty save is treated as a first launch, so any saved language code is ignored.
        SetLanguage(SaveSystem.Instance.IsEmpty());

        //Don't destroy this once the game starts loading. Destroying it too early causes the language
        //manager to reset itself, so the language would appear as default every time the game starts
        DontDestroyOnLoad(gameObject);
    }

    private void SetLanguage(bool firstLaunch)
    {
        gameObject.GetAddComponent<LanguageManager>();

        string savedLanguageCode = SaveSystem.Instance.GameSettings.LanguageCode;
        if (firstLaunch || string.IsNullOrEmpty(savedLanguageCode))
        {
            string systemLanguageCode = GameUtil.GetLanguageCode(Application.systemLanguage.ToString());
            if (LanguageManager.Instance.IsLanguageSupported(systemLanguageCode))
            {
                LanguageManager.Instance.ChangeLanguage(systemLanguageCode);
            }
            else
            {
                LanguageManager.Instance.ChangeLanguage(LANGUAGE_CODE_DEFAULT);
            }
        }
        else
        {
            if (LanguageManager.Instance.IsLanguageSupported(savedLanguageCode))
            {
                LanguageManager.Instance.ChangeLanguage(savedLanguageCode);
            }
            else
            {
                LanguageManager.Instance.ChangeLanguage(LANGUAGE_CODE_DEFAULT);
            }
        }

        // Stores the language that actually loaded, so an unsupported saved code is replaced by
        // the fallback in the settings.
        SaveSystem.Instance.GameSettings.LanguageCode = LanguageManager.Instance.LoadedLanguage;
    }
}
