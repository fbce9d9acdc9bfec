/*
 * Posts the EventKey sound event on the agent's GameObject, or logs a warning for a null or empty
 * key, and always succeeds.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Wwise")]
	[Name("Play Sound")]
	[Description("Play a sound.")]
	public class PlaySound : ActionTask 
	{
		public string EventKey;

		protected override string info {
			// An empty key still shows the " - " separator.
			get { return "Play Sound" + (EventKey != null ? " - " + EventKey : string.Empty); }
		}

		protected override void OnExecute () {
			if ( string.IsNullOrEmpty( EventKey ) ) {
				Debug.LogWarning( "Invalid sound event key." );
			}
			else {
				Audio.PostEvent( EventKey, agent.gameObject );
			}
			EndAction( true );
		}
	}
}
