/*
 * Condition that never passes through OnCheck; it yields success only when the TouchController
 * reports that a touch has begun.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Conditions
{
	[Category("BELTENIX - Comics")]
	[Description("Returns success as soon as any input is detected from any source.")]
	[Name("Input Any")]
	public class InputAny : ConditionTask
	{
		protected override string info
		{
			get { return "Input Any"; }
		}

		protected override string OnInit()
		{
			// Removing the handler before adding it stops a repeated OnInit from subscribing Touch
			// twice; removing a handler that is not subscribed has no effect.
			TouchController.Instance.OnTouchBegan -= Touch;
			TouchController.Instance.OnTouchBegan += Touch;

			return base.OnInit();
		}

		protected void OnDestroy()
		{
			TouchController.Instance.OnTouchBegan -= Touch;
		}

		protected override bool OnCheck()
		{
			return false;
		}

		void Touch(TouchInfo touchInfo)
		{
			YieldReturn(true);
		}
	}
}
