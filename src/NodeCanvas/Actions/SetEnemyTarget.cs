/*
 * Sets the gameplay enemy target to the Entity on the blackboard object. The target becomes null
 * when the variable is null or the object has no Entity.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using BELTENIX;
using UnityEngine;
using NodeCanvas.Conditions;

namespace NodeCanvas.Actions
{
	[Name("Set Enemy Target")]
	[Description("Set the enemy target.")]
	[Category("BELTENIX - Quests")]
	public class SetEnemyTarget : ActionTask 
	{
		public BBGameObject EnemyTarget;

		protected override string info {
			get { return "Set Enemy Target" + (EnemyTarget.isNull == false ? " - " + EnemyTarget.value.name : string.Empty); }
		}

		protected override void OnExecute () {
			Gameplay.Instance.EnemyTarget = EnemyTarget.isNull ? null : EnemyTarget.value.GetComponent<Entity>();
			EndAction( true );
		}
	}
}
