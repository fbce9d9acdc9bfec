/*
 * Calls TryBeginBattle on the Battle component of the blackboard object and succeeds without
 * checking its outcome. An object without a Battle is skipped.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using BELTENIX;
using UnityEngine;
using BELTENIX.Battles;

namespace NodeCanvas.Actions
{
	[Name("Start Battle")]
	[Description("Starts the given battle.")]
	[Category("BELTENIX - Quests")]
	public class StartBattle : ActionTask
	{
		public BBGameObject Battle;

		protected override string info {
			get { return "Start Battle" + (string.IsNullOrEmpty(Battle.dataName) ? string.Empty : " - " + Battle.dataName); }
		}

		protected override void OnExecute () {
			var battle = Battle.value.GetComponent<Battle>();
			if ( battle != null ) {
				battle.TryBeginBattle();
			}

			EndAction( true );
		}
	}
}
