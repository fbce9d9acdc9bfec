/*
 * Gives the BossBoxMax agent a new TeleportTarget, taken from the transform of a blackboard game
 * object, and ends at once; the label shows the object's name when one is set.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions {
    [Category("BELTENIX - AI")]
    [Name("Set Teleport Target")]
    [AgentType(typeof(BossBoxMax))]
    public class SetTeleportTarget : ActionTask {
        public BossBoxMax Agent {
            get { return agent as BossBoxMax; }
        }

        public BBGameObject TeleportTarget;

        protected override string info {
            get { return "Set Teleport Target" + (TeleportTarget.isNull == false ? " - " + TeleportTarget.value.name : string.Empty); }
        }

        protected override void OnExecute() {
            Agent.TeleportTarget = TeleportTarget.value.transform;
            EndAction();
        }
    }
}
