/*
 * Node-graph action that asks the agent's grid navigator to shift one lane up or down, then ends
 * with whatever the move attempt returns, so a blocked move fails the task.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
    [AgentType(typeof(DrivingGridNavigator))]
    [Name("Change Lane")]
    [Category("BELTENIX - Driving AI")]
    public class ChangeLane : ActionTask
    {
        /// <summary>
        /// True requests an upward move; false requests a downward one.
        /// </summary>
        public bool Up;

        private DrivingGridNavigator navigator { get { return agent as DrivingGridNavigator; } }

        protected override string info
        {
            get { return "Change Lane - " + (Up ? "Up" : "Down"); }
        }

        protected override void OnExecute()
        {
            var result = navigator.TryMove(Up ? DirectionType.Up : DirectionType.Down);
            EndAction(result);
        }
    }
}
