/*
 * Writes NewDuration, default 1, into the BossDarrell agent's SlamVulnerableDuration and ends the
 * action in the same frame, so the value holds from then until it is set again.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Set Slam Vulnerable Duration")]
    [AgentType(typeof(BossDarrell))]
    public class SetSlamVulnerableDuration : ActionTask {
        public BossDarrell Agent {
            get { return agent as BossDarrell; }
        }

        public BBFloat NewDuration = 1;

        protected override string info {
            get { return "Set Slam Vulnerable Duration - " + NewDuration.value.ToString("0.00"); }
        }

        protected override void OnExecute() {
            Agent.SlamVulnerableDuration = NewDuration;
            EndAction();
        }
    }
}
