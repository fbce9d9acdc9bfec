using BELTENIX;
using NodeCanvas.DialogueTrees;

namespace NodeCanvas.BehaviourTrees
{
	/// <summary>
	/// A dialogue tree shown by the HUD: it is queued on the HUD dialogue while it runs, so the
	/// lines of its statement nodes reach the screen.
	/// </summary>
	public class BeltenixDialogueTree : DialogueTree
	{
		protected override void OnGraphStarted()
		{
			Gameplay.Instance.Hud.Dialogue.DialogueTreeStarted(this);
		}

		protected override void OnGraphStopped()
		{
			Gameplay.Instance.Hud.Dialogue.DialogueTreeEnded();
		}
	}
}
