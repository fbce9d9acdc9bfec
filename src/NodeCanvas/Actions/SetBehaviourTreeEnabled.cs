using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    /// <summary>
    /// Turns the behaviour tree of an Entity agent on or off.
    /// </summary>
    [Category("BELTENIX - AI")]
    [Name("Set Behaviour Tree Enabled")]
    [AgentType(typeof(Entity))]
    public class SetBehaviourTreeEnabled : ActionTask {
        
        public BBBool Enabled;
        
        protected override string info {
			get { return "Set Behaviour Tree Enabled=' " + Enabled + "'";  }
		}
		
        protected override void OnExecute()
		{
            (agent as Entity).IsBehaviourTreeEnabled = Enabled;
            EndAction(true);
        }
    }
}
