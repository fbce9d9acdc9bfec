/*
 * Hides the skip button on the gameplay HUD through the Gameplay singleton and succeeds on the
 * same frame; nothing here shows the button again.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using Gameplay = BELTENIX.Gameplay;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics")]
	[Name("Disable Skipping")]
	[Description("Permanently disables skipping for the current comic (use only near the end to prevent transition issues).")]
	public class DisableSkipping : ActionTask
	{
		protected override void OnExecute()
		{
			Gameplay.Instance.Hud.HideSkipButton();
			EndAction(true);
		}
	}
}
