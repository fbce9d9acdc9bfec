using UnityEngine;

namespace BELTENIX.UI.Hud
{
	// Displays info about an item.
	public class ItemInfoPanel : MonoBehaviour 
	{
		public LocalizeText NameLabel;
		public LocalizeText TypeLabel;
		public LocalizeText DescriptionLabel;
		
		// Start with default values
		void Awake()
		{
			// Clears all three labels at startup so nothing shows until an item is chosen.
			UpdateInfo(null);
		}

		// Update the display with the new values
		public void UpdateInfo(Items.UIInfo uiInfo)
		{
			// A null info clears the labels instead of leaving the previous item's text.
			if(uiInfo != null)
			{
				NameLabel.Key = uiInfo.NameKey;
				TypeLabel.Key = uiInfo.TypeKey;
				DescriptionLabel.Key = uiInfo.DescriptionKey;
			}
			else
			{
				// The info might have previously been null, so we need to reset things to ""
				NameLabel.Key = string.Empty;
				TypeLabel.Key = string.Empty;
				DescriptionLabel.Key = string.Empty;
			}
		}
	}
}
