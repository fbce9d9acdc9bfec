/*
 * True when the agent's transform is seen by the main camera, using the IsSeenByMainCamera
 * extension.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Conditions {
    [Category("BELTENIX - AI")]
    [Name("Is On Screen")]
    [AgentType(typeof(Transform))]
    public class IsOnScreen : ConditionTask {
        public Transform Agent {
            get { return agent as Transform; }
        }

        protected override bool OnCheck() {
            return Agent.IsSeenByMainCamera();
        }
    }
}
