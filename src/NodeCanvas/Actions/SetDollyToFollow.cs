/*
 * Tells the agent FollowHeroPlatform to start following and succeeds. It fails without acting when
 * the agent is not that type, unlike the actions above that succeed regardless.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Set Dolly To Follow")]
	[Description("Force the dolly to follow the hero.")]
	[Category("BELTENIX - Quests")]
	[AgentType(typeof(FollowHeroPlatform))]
	public class SetDollyToFollow : ActionTask 
	{
		protected override string info {
			get { return "Set Dolly To Follow"; }
		}

		protected override void OnExecute () {
			var dolly = agent as FollowHeroPlatform;
			if ( dolly != null ) {
				dolly.StartFollowing();
				EndAction( true );
			}
			else {
				EndAction( false );
			}
		}
	}
}
