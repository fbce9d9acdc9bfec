/*
 * Sets the steering agent's MaxSpeed to the value of NewMax, which defaults to 10, and then ends
 * the action in the same frame. The node label shows that value with two decimals.
 */
using BELTENIX;
using BELTENIX.Steering;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Set Max Speed")]
    [AgentType(typeof(SteeringAgent))]
    public class SetMaxSpeed : ActionTask {
        public SteeringAgent Agent {
            get { return agent as SteeringAgent; }
        }

        public BBFloat NewMax = 10;

        protected override string info {
            get { return "Set Max Speed - " + NewMax.value.ToString("0.00"); }
        }

        protected override void OnExecute() {
            Agent.MaxSpeed = NewMax;
            EndAction();
        }
    }
}
