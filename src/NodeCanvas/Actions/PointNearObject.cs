/*
 * Stores in the blackboard a random point around a target object, or around the agent when no
 * target is set. With both radii at zero the point is the position itself; otherwise it lies in a
 * random direction, at a random distance between the radii.
 */
using UnityEngine;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - AI")]
	[Name("Point Near Object")]
	[AgentType(typeof(Transform))]
	public class PointNearObject : ActionTask
	{
		public BBGameObject Target;
		public BBFloat MinRadius;
		public BBFloat MaxRadius;
		[BlackboardOnly]
		public BBVector2 SaveAs;

		protected override string info
		{
			get { return "Point Near " + (Target.isNull == false ? Target.ToString() : "Agent"); }
		}

		protected override void OnExecute()
		{
			Vector2 targetPosition = Target.isNull ? agent.transform.position : Target.value.transform.position;
			Vector2 point;
			if (MinRadius == 0f && MaxRadius == 0f) {
				point = targetPosition;
			} else {
				Vector2 offset = MathExtensions.ToDirectionFromDegrees(Random.Range(0f, 360f));
				// With MinRadius and MaxRadius both 3, every point falls on a circle of radius 3
				// around the target.
				point = targetPosition + offset * Random.Range(MinRadius, MaxRadius);
			}
			SaveAs.value = point;
			EndAction(true);
		}
	}
}
