/*
 * Sets the DoLoop flag on the SimpleLoopingSection agent from a blackboard bool, which defaults to
 * true, then ends at once; the label reads "Will Loop" or "Will Not Loop" to match.
 */
using BELTENIX.Driving;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - Quests")]
    [Name("Set Section Should Loop")]
    [AgentType(typeof(SimpleLoopingSection))]
    public class SetShouldLoop : ActionTask {
        public SimpleLoopingSection Agent {
            get { return agent as SimpleLoopingSection; }
        }

        public BBBool ShouldLoop = true;

        protected override string info {
            get { return "Looping Section Will " + (!ShouldLoop ? "Not " : string.Empty) + "Loop"; }
        }

        protected override void OnExecute() {
            Agent.DoLoop = ShouldLoop;
            EndAction();
        }
    }
}
