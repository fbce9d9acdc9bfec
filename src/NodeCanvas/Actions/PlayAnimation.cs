/*
 * Plays the clip by name on the agent Animator and ends at once, or, with WaitUntilDone, ends when
 * elapsed time reaches the clip length divided by the playback speed.
 */
using NodeCanvas.Conditions;
using NodeCanvas.Framework;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Play Animation")]
	[Description("Play an animation.")]
	[Category("BELTENIX - Quests")]
	[AgentType(typeof(Animator))]
	public class PlayAnimation : ActionTask
	{
		public AnimationClip Animation;
		public bool WaitUntilDone = true;

		private Animator animator { get { return (Animator)agent; } }

		protected override string info { get { return "Play Animation" + ( Animation != null ? " - " + Animation.name : string.Empty ); } }

		protected override void OnExecute () {
			animator.Play(Animation.name);
			if (!WaitUntilDone) {
				EndAction(true);
			}
		}

		protected override void OnUpdate () {
			// A 2 s clip at speed 0.5 ends after 4 s.
			if (WaitUntilDone && elapsedTime >= Animation.length / animator.speed) {
				EndAction(true);
			}
		}
	}
}
