using SmartLocalization;

public static class Language
{
    /// <summary>
    /// The loaded language's text for the key: empty for a null or empty key, the key itself
    /// when the language has no such text.
    /// </summary>
    public static string GetString(string key)
    {
        if (string.IsNullOrEmpty(key))
            return string.Empty;

        string text = LanguageManager.Instance.GetTextValue(key);
        return text ?? key;
    }
}
