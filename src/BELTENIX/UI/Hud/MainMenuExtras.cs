using UnityEngine;
using DG.Tweening;
using BELTENIX.GameCenter;

namespace BELTENIX.UI.Hud
{
	/// <summary>
	/// Main menu extras overlay. Contains "Credits" and "Rate this Game" buttons.
	/// </summary>
	public class MainMenuExtras : OptionsMenu
	{
		// Credits button pressed
		public void PlayCredits()
		{
			// Bring down the options screen first
			Close ();

			BeltenixGame.Instance.UIStack.Push("Credits", null, false, null);
		}
		
		// Rate this game button pressed.
		public void RateThisGame()
		{
			// Open the store page
			Application.OpenURL("market://details?id=com.example.beltenix");
		}
		
		// "More games" button pressed
		public void MoreTallaVexGames()
		{
			UpsightIntegration.ShowPlacement("game_moregames");
		}
	}
}
