/*
 * Reports whether the driving grid cell in the agent's lane at the next slot index is blocked by
 * anything on the "Obstacles" or "Props" layers. Example: Slot 3 tests slot 4.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions {
    [Category("BELTENIX - AI")]
    [AgentType(typeof(DrivingGridNavigator))]
    [Name("Is Obstacle Ahead")]
    public class IsObstacleAhead : ConditionTask {
        private int blockerMask;

        public DrivingGridNavigator Agent {
            get { return agent as DrivingGridNavigator; }
        }

        protected override string info {
            get { return "Is Obstacle Ahead"; }
        }

        protected override void OnAwake() {
            // The layer mask is built once on awake instead of on every check.
            blockerMask = LayerMask.GetMask("Obstacles", "Props");
        }

        protected override bool OnCheck() {
            return DrivingTarget.Instance.IsBlocked(Agent.Lane, Agent.Slot + 1, blockerMask);
        }
    }
}
