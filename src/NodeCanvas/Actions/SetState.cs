/*
 * Moves the Entity agent into the state stored under StateKey and keeps the action running until
 * that state reports it is done or it is left. Init finds the state and wires up its events;
 * execute asks the agent to switch and fails at once if the switch is refused.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Set State")]
    [AgentType(typeof(Entity))]
    public class SetState : ActionTask {
        private IEntityState entityState;

        public string StateKey = "Idle";

        public Entity Agent {
            get { return agent as Entity; }
        }

        protected override string info {
            get { return "Set State" + (StateKey != null ? " - " + StateKey : string.Empty); }
        }

        /// <summary>
        /// Handlers from a previous init are removed before new ones are added, so the same events
        /// never call this task twice.
        /// </summary>
        protected override string OnInit() {
            if (entityState != null) {
                entityState.OnDone -= State_OnDone;
                entityState.OnExited -= State_OnExited;
            }

            if (Agent.StatesByKey.TryGetValue(StateKey, out entityState)) {
                entityState.OnDone += State_OnDone;
                entityState.OnExited += State_OnExited;
            }

            else {
                // A key not in StatesByKey returns a message instead of null, which marks the task
                // as failed to initialise.
                return $"State key '{StateKey}' doesn't exist on {agent.name}";
            }

            return null;
        }

        protected override void OnExecute() {
            if (!Agent.SetState(StateKey)) {
                EndAction(false);
            }
        }

        private void State_OnDone() {
            EndAction();
        }

        /// <summary>
        /// Leaving the state before it finishes counts as a failure.
        /// </summary>
        private void State_OnExited() {
            EndAction(false);
        }
    }
}
