/*
 * Starts the Upsight SDK on Start, reports an app open and requests the game_launch placement,
 * then repeats the app open with the game_resume placement each time the app comes back from
 * pause.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BELTENIX {

	public class UpsightIntegration : MonoBehaviour {

		const string APP_TOKEN = "YOUR_UPSIGHT_APP_TOKEN";
		const string APP_SECRET = "YOUR_UPSIGHT_APP_SECRET";

		void Start () {
			Upsight.init(APP_TOKEN, APP_SECRET, null);
			Upsight.requestAppOpen();
			ShowPlacement("game_launch");
		}

		void OnApplicationPause(bool pauseStatus) {
			if (!pauseStatus) {
				// we are resuming
				Upsight.requestAppOpen();
				ShowPlacement("game_resume");
			}
		}

		public static void ShowPlacement(string placementID){
			Upsight.sendContentRequest(placementID, false, true, (Dictionary<string, object>)null);
		}

	}

}
