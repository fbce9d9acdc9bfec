/*
 * Condition that compares a CanvasGroup's alpha with a blackboard value by equality, greater-than
 * or less-than; the info label shows the comparison with the value to two decimals.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions
{
	[Description("Returns success if the specified alpha value comparison is true.")]
	[Name("Check Canvas Group Alpha")]
	[Category("BELTENIX - Comics")]
	public class CheckCanvasGroupAlpha : ConditionTask
	{
		public enum Mode
		{
			EqualTo,
			GreaterThan,
			LessThan
		}

		public CanvasGroup CanvasGroup;
		public Mode CheckMode;
		public BBFloat Value = 0f;

		protected override string info
		{
			get
			{
				return (CanvasGroup != null ? CanvasGroup.name + "." : string.Empty)
					+ "alpha"
					+ (CheckMode == Mode.EqualTo ? " == " : CheckMode == Mode.GreaterThan ? " > " : " < ")
					+ Value.value.ToString("0.00");
			}
		}

		protected override bool OnCheck()
		{
			// EqualTo uses exact float equality with no tolerance; any mode that is neither
			// EqualTo nor GreaterThan falls through to LessThan.
			if (CheckMode == Mode.EqualTo)
				return CanvasGroup.alpha == Value.value;
			else
				if (CheckMode == Mode.GreaterThan)
					return CanvasGroup.alpha > Value.value;
				else
					return CanvasGroup.alpha < Value.value;
		}
	}
}
