/*
 * Turns the Entity agent toward the hero's position on the XY plane, then succeeds in the same
 * frame.
 */
using BELTENIX;
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Look At Hero")]
    [AgentType(typeof(Entity))]
    public class LookAtHero : ActionTask {
        public Entity Agent {
            get { return agent as Entity; }
        }

        protected override string info {
            get { return "Look At Hero"; }
        }

        protected override void OnExecute() {
            Agent.LookAt(Gameplay.Instance.Hero.transform.position.XY());
            EndAction(true);
        }
    }
}
