/*
 * True only when the agent's current state is the very object registered under StateKey; an
 * unknown key logs a warning and returns false instead.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions {
    [Category("BELTENIX - AI")]
    [Name("Is In State")]
    [AgentType(typeof(Entity))]
    public class IsInState : ConditionTask {
        public string StateKey = "Punch";

        public Entity Agent {
            get { return agent as Entity; }
        }

        protected override string info {
            get { return "Is In State " + StateKey; }
        }

        protected override bool OnCheck() {
            if (!Agent.StatesByKey.TryGetValue(StateKey, out var state)) {
                Debug.LogWarning("Not a valid entity state.");
                return false;
            }

            return Agent.State == state;
        }
    }
}
