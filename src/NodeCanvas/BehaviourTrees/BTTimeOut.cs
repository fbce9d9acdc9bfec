/*
 * A decorator that lets its child run only while a countdown lasts. Each tick takes the frame time
 * off the timer and then runs the child, returning its status. Once the timer reaches zero, the
 * child is reset and a chosen status is given instead. Starting the graph and resetting the node
 * refill the timer, and every change made through the property is copied to a blackboard float.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees {
    [Category("Decorators")]
    [Name("Time Out")]
    [Description("The decorated node must return success before time runs out.")]
    public class BTTimeOut : BTDecorator {
        public enum TimeOutReturnStatus {
            ReturnFailure,
            ReturnSuccess
        }

        public BBFloat TimerLength = new BBFloat { value = 5 };
        public TimeOutReturnStatus TimeOutStatus;

        [BlackboardOnly]
        public BBFloat TimeRemainingOutput;
        
        private float timeRemaining;

        public override void OnGraphStarted() {
            ResetTimer();
        }
        
        /// <summary>
        /// Writes made through this property also update TimeRemainingOutput; ResetTimer writes the
        /// field, so the output shows the refilled time only after the next tick.
        /// </summary>
        private float TimeRemaining {
            get { return timeRemaining; }
            set {
                timeRemaining = value;
                TimeRemainingOutput.value = timeRemaining;
            }
        }

        protected override void OnReset() {
            ResetTimer();
        }

        protected override Status OnExecute(Component agent, Blackboard blackboard) {
            if (decoratedConnection == null) {
                return Status.Resting;
            }

            // With TimerLength 5 at 60 frames per second, about 300 ticks pass before the timeout.
            TimeRemaining -= Time.deltaTime;

            // The timer is clamped at zero, so later ticks keep returning the timeout status until
            // a reset refills it.
            if (TimeRemaining <= 0) {
                decoratedConnection.ResetConnection();
                TimeRemaining = 0;
                
                switch (TimeOutStatus) {
                    case TimeOutReturnStatus.ReturnSuccess:
                        return Status.Success;
                    
                    case TimeOutReturnStatus.ReturnFailure:
                    default:
                        return Status.Failure;
                }
            }

            return decoratedConnection.Execute(agent, blackboard);
        }

        private void ResetTimer() {
            timeRemaining = TimerLength.value;
        }
    }
}
