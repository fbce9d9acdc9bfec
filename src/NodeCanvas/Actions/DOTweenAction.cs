using NodeCanvas.Framework;
using DG.Tweening;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using ParadoxNotion.Serialization;
using UnityEngine;

namespace NodeCanvas.Actions
{
	/// <summary>
	/// Base for actions that play one tween, optionally after a delay, and end either right away or
	/// when the tween finishes.
	/// </summary>
	[Category("BELTENIX - Comics")]
	public abstract class DOTweenAction : ActionTask
	{
		public bool DestroyOnDone;

		public BBFloat Length = 1;
        public BBFloat Delay = 0;
		public Ease Ease = Ease.Linear;
        public bool WaitUntilDone = true;

		protected sealed override void OnExecute()
		{
			var sequence = DOTween.Sequence();
			// Paused so the whole sequence is built before anything plays.
			sequence.Pause();

            // A delay of 0 or less adds no interval.
            if (Delay > 0)
            {
                sequence.AppendInterval(Delay);
			}

			sequence.Append(PrepareTween());

			// When not waiting, the action succeeds at once and the tween plays on by itself; its
			// done work (such as DestroyOnDone) still runs when it ends.
			sequence.OnComplete(OnSequenceDone);
			if (!WaitUntilDone) {
				EndAction(true);
			}

			sequence.Play();
		}

		protected abstract Tween PrepareTween();

		/// <summary>
		/// Ends the action with success. Overrides should call this base.
		/// </summary>
		protected virtual void OnSequenceDone() {
			EndAction(true);
		}
	}
}
