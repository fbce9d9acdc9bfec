/*
 * Closes the assigned Comic, starts a one-second fade from colour and a MoveBlackBars(0, 1) call,
 * then succeeds at once without waiting for either transition.
 */
using BELTENIX;
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
	[Description("Triggers the end of the comic.")]
	[Category("BELTENIX - Comics")]
	[Name("End Comic")]
	public class EndComic : ActionTask
	{
		public Comic Comic;

		protected override void OnExecute()
		{
			Comic.Close();
			BeltenixGame.Instance.Transitions.FadeFromColor(1.0f);
			BeltenixGame.Instance.Transitions.MoveBlackBars(0.0f, 1.0f);
			EndAction(true);
		}
	}
}
