/*
 * Waits for a touch that lands on a 2D collider and succeeds when it does. OnExecute subscribes
 * Touch to the shared TouchController's OnTouchBegan event. OnStop unsubscribes it and, if
 * HideOnEnd is set, deactivates the target.
 */
using BELTENIX;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics")]
	[Description("Returns success as soon as correct input is detected on the designated target or button.")]
	[Name("Input Target")]
	public class InputTarget : ActionTask
	{
		protected override string info
		{
			get { return "Input Target" + (TouchTarget != null ? " - " + TouchTarget.name : string.Empty); }
		}

		public Collider2D TouchTarget;
		public string KeyboardKey;
		public string GamepadKey;

		public bool FailOnMiss;
		public bool HideOnEnd;

		protected override void OnExecute()
		{
			TouchController.Instance.OnTouchBegan += Touch;
		}

		protected override void OnStop()
		{
			UnregisterTouch();
			if (HideOnEnd)
				TouchTarget.gameObject.SetActive(false);
		}

		void OnDestroy()
		{
			UnregisterTouch();
		}

		void UnregisterTouch()
		{
			TouchController.Instance.OnTouchBegan -= Touch;
		}

		void Touch(TouchInfo touchInfo)
		{
			// The touch is mapped through SceneUtil.PositionInSpace relative to the target and
			// back to world space for OverlapPoint; a miss fails the action only when FailOnMiss
			// is set, otherwise it keeps waiting.
			var pos = (Vector2)TouchTarget.transform.TransformPoint(SceneUtil.PositionInSpace(touchInfo.PositionUnits, true, TouchTarget.transform));
			if (TouchTarget.OverlapPoint(pos))
				EndAction(true);
			else if (FailOnMiss)
				EndAction(false);
		}
	}
}
