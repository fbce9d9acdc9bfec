/*
 * Shows the HUD title bar of the chosen type and waits for its Done event, then shows the go arrow
 * in the chosen direction and succeeds.
 */
using NodeCanvas.Framework;
using BELTENIX;
using UnityEngine;
using BELTENIX.UI.Hud;

namespace NodeCanvas.Actions
{
	[Name("Play Title Bar")]
	[Description("Plays title bar effect.")]
	[Category("BELTENIX - UI")]
	public class PlayTitleBar : ActionTask
	{
		public TitleBarType TitleType;
		public GoArrow.Direction Arrow;

		protected override string info {
			get { return "Play Title Bar"; }
		}

		protected override void OnExecute () {
			var titleBar = Gameplay.Instance.Hud.PlayTitleBar(TitleType);
			// The action stays running until this handler fires.
			titleBar.Done += OnDone;
		}

		private void OnDone() {
			Gameplay.Instance.Hud.PlayGoArrow(Arrow);
			EndAction( true );
		}
	}
}
