/*
 * Decorator that runs a fill-and-drain minigame around its child. The gauge drains every tick, and
 * each child success adds a fixed amount. The decorator succeeds when the gauge is full and fails
 * at empty only if FailOnEmpty is set. The fill value lives in one private field that is reset on
 * awake, on graph start and on reset, and it is pushed to an optional Slider each tick.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;
using UnityEngine.UI;

namespace NodeCanvas.BehaviourTrees 
{
	[Category("BELTENIX - Comics")]
	[Name("PowerGaugeGame")]
	[Description("Power gauge minigame that players need to fill with repeated success actions while it slowly drains. Returns success once full.")]
	public class PowerGaugeGame : BTDecorator
	{
		public Slider PowerGauge;

		[SliderField(0f,1f)] public BBFloat InitialFill = 0.5f;
		public BBFloat FillRatePerSuccess = 0.05f;
		public BBFloat DrainRatePerSecond = 0.1f;
		public BBBool FailOnEmpty = false;

		/// <summary>
		/// Current gauge level, kept in 0..1 by the clamps below.
		/// </summary>
		private float fill;

		protected override void OnAwake()
		{
			ResetFill();
		}

		public override void OnGraphStarted()
		{
			ResetFill();
		}

		protected override void OnReset()
		{
			ResetFill();
		}

		protected override Status OnExecute(Component agent, Blackboard blackboard)
		{
			// With no child attached, the decorator reports Resting and changes nothing.
			if (decoratedConnection == null)
			{
				return Status.Resting;
			}

			// Drain scales with frame time. At 0.1 per second and a 0.016 s frame, 0.5 becomes
			// 0.4984.
			fill = Mathf.Clamp01(fill - Time.deltaTime * DrainRatePerSecond);

			var status = decoratedConnection.Execute(agent, blackboard);

			if (status == Status.Success)
			{
				fill = Mathf.Clamp01(fill + FillRatePerSuccess);
				// The child connection is reset after a success so that it can run and succeed
				// again on later ticks.
				decoratedConnection.ResetConnection();
			}

			if (PowerGauge != null)
			{
				PowerGauge.value = fill;
			}

			if (fill >= 1.0f)
			{
				return Status.Success;
			}
			// An empty gauge without FailOnEmpty keeps the game running.
			if (fill <= 0.0f && FailOnEmpty)
			{
				return Status.Failure;
			}

			return Status.Running;
		}

		private void ResetFill()
		{
			fill = InitialFill;
		}
	}

}
