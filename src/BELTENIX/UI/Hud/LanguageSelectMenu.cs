using UnityEngine;
using SmartLocalization;
using BELTENIX.Saves;

namespace BELTENIX.UI.Hud
{
	// Manages the Language selection screen
	public class LanguageSelectMenu : UIOverlay 
	{
		public void ChangeLanguage(string languageCode)
		{
			if(string.IsNullOrEmpty(languageCode))
			{
				// Empty or unsupported codes only log a warning, and the menu stays open.
				Debug.LogWarning("Invalid language key.");
			}
			// Make sure the language is supported
			else if(!LanguageManager.Instance.IsLanguageSupported(languageCode))
			{
				Debug.LogWarning("Language \"" + languageCode + "\" is not supported.");
			}
			else
			{
				// The language is applied first, then stored in the settings, and the menu closes
				// only when both succeed.
				LanguageManager.Instance.ChangeLanguage(languageCode);

				// Store the language in the game settings
				SaveSystem.Instance.GameSettings.LanguageCode = languageCode;
				SaveSystem.Instance.Save();
				Close ();
			}
		}
	}
}
