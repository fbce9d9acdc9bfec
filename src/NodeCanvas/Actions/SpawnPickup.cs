/*
 * Clones the agent Bouncer at the SpawnPosition object's position with no rotation and gives the
 * clone BounceDirection as its spread direction. The agent itself only serves as the template.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using UnityEngine;
using BELTENIX.Items.Pickups;

namespace NodeCanvas.Actions
{
	[Name("Spawn Pickup")]
	[Description("Spawns a pickup and optionally sets its bounce direction.")]
	[Category("BELTENIX - Quests")]
	[AgentType(typeof(Bouncer))]
	public class SpawnPickup : ActionTask 
	{
		public BBGameObject SpawnPosition;
		public BBVector2 BounceDirection;
		
		protected override string info {
			get { return "Spawn " + agentInfo + " at " + SpawnPosition; }
		}

		protected override void OnExecute () {
			var pickup = Object.Instantiate( agent, SpawnPosition.value.transform.position, Quaternion.identity ) as Bouncer;
			pickup.SpreadDirection = BounceDirection;
			EndAction( true );
		}
	}
}
