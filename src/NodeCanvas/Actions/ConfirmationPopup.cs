/*
 * Behaviour-tree action that pushes a confirmation popup onto the game's UI stack and stays
 * running until the popup reports a choice through its callback.
 */
using NodeCanvas.Framework;
using ParadoxNotion;
using ParadoxNotion.Design;
using UnityEngine.Audio;
using BELTENIX;
using DG.Tweening;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX")]
	[Name("Confirmation Popup")]
	[Description("Shows a confirmation popup. Returns success if the YES option is chosen, failure if the NO option is chosen.")]
	public class ConfirmationPopup : ActionTask
	{
		public BELTENIX.UI.ConfirmationInfo ConfirmationInfo;

		protected override void OnExecute()
		{
			base.OnExecute();

			// Confirmation is passed as the callback, so the action has no result until the popup
			// invokes it.
			BeltenixGame.Instance.UIStack.Push( "ConfirmationPopup", Confirmation, false, ConfirmationInfo );
		}

		private void Confirmation( object confirmationResult )
		{	
			// Any non-null result counts as YES and ends with success. Null ends with failure.
			EndAction( confirmationResult != null );
		}
	}
}
