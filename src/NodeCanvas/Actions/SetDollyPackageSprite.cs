/*
 * Puts NewSprite on the package sprite of the agent FollowHeroPlatform, even when NewSprite is
 * null. An agent of another type is skipped, and the action still succeeds.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Set Dolly Package Sprite")]
	[Description("Update the package sprite on the hover dolly.")]
	[Category("BELTENIX - Quests")]
	[AgentType(typeof(FollowHeroPlatform))]
	public class SetDollyPackageSprite : ActionTask 
	{
		public Sprite NewSprite;

		protected override string info {
			get { return "Set Dolly Package Sprite" + ( NewSprite != null ? " - " + NewSprite.name : string.Empty ); }
		}

		protected override void OnExecute () {
			var dolly = agent as FollowHeroPlatform;
			if ( dolly != null ) {
				dolly.PackageSprite.sprite = NewSprite;
			}

			EndAction( true );
		}
	}
}
