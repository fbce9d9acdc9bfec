/*
 * Passes on the driving navigator's WasShoved flag as this condition's result; nothing here clears
 * the flag.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Conditions {
    [Category("BELTENIX - AI")]
    [Name("Was Shoved")]
    [AgentType(typeof(DrivingGridNavigator))]
    public class WasShoved : ConditionTask {

        public DrivingGridNavigator Agent {
            get { return agent as DrivingGridNavigator; }
        }

        protected override string info {
            get { return "Was Shoved"; }
        }

        protected override bool OnCheck() {
            return Agent.WasShoved;
        }
    }
}
