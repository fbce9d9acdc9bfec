/*
 * A Fader that sets its child Text to each new message and then resumes without forcing.
 */
using UnityEngine.UI;

namespace BELTENIX.UI.Hud { 
	public class InfoTextFader : Fader
	{
		private Text label;

		protected override void Awake()
		{
			base.Awake();

			label = GetComponentInChildren<Text>();
		}

		public void UpdateString(string message)
		{
			label.text = message;

	        Resume (false);
		}
	}
}
