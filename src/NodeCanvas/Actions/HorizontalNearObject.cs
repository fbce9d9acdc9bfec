/*
 * Picks a random point to the left or right of a target, or of the agent when no target is set,
 * and stores it in a blackboard Vector2. The horizontal distance lies between the two radii and
 * the vertical offset within plus or minus VerticalDistance, then the action succeeds at once.
 */
using System;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using NodeCanvas.Variables;
using ParadoxNotion.Serialization;
using UnityEngine;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Horizontal Near Object")]
    [AgentType(typeof(Transform))]
    public class HorizontalNearObject : ActionTask {

        public BBGameObject Target;
        public BBFloat MinRadius;
        public BBFloat MaxRadius;
        public BBFloat VerticalDistance;

        [BlackboardOnly]
        public BBVector2 SaveAs;

        protected override string info {
            get { return "Horizontal Near " + (Target.isNull == false ? Target.ToString() : "Agent"); }
        }

        protected override void OnExecute() {
            var targetPosition = (Vector2) (Target.isNull ? agent.transform.position : Target.value.transform.position);
            // The integer Random.Range excludes its upper bound, so it yields 0 or 1, giving an
            // even chance of either side.
            var horizontalSign = UnityEngine.Random.Range(0, 2) == 0 ? -1f : 1f;
            // Equal radii skip the random call. Example: target at (3, 2), sign -1, distance 1.5
            // and vertical 0.2 give the point (1.5, 2.2).
            var horizontalDistance = MinRadius.value == MaxRadius.value ? MinRadius.value : UnityEngine.Random.Range((float) MinRadius, (float) MaxRadius);
            var verticalDistance = VerticalDistance.value == 0f ? 0f : UnityEngine.Random.Range(-(float) VerticalDistance, (float) VerticalDistance);
            var offset = new Vector2(horizontalSign * horizontalDistance, verticalDistance);
            var point = targetPosition + offset;

            SaveAs.value = point;
            EndAction(true);
        }

    }
}
