/*
 * Empties the ChargeGate component on the blackboard object. A null object or a missing component
 * is skipped silently, and the action still succeeds.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Reset Charge Gate")]
	[Description("Resets a charge gate to empty.")]
	[Category("BELTENIX - Quests")]
	public class ResetChargeGate : ActionTask 
	{
		public BBGameObject ChargeGate;

		protected override string info {
			get { return "Reset Charge Gate" + (ChargeGate.isNull == false ? " - " + ChargeGate.dataName : string.Empty); }
		}

		protected override void OnExecute () {
			if ( ChargeGate.isNull == false ) {
				// GetComponent searches only that object, not its children.
				var gate = ChargeGate.value.GetComponent<ChargeGate>();
				if ( gate != null ) {
					gate.Empty();
				}
			}

			EndAction( true );
		}
	}
}
