/*
 * A node action that drops the items chosen by Mask at the agent's position, moved by the agent's
 * Entity drop offset when it has one. It finishes successfully in the same call.
 */
using BELTENIX.Items.Drops;
using BELTENIX.Saves;
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
    [Name("Drop Items")]
    [Category("BELTENIX - AI")]
    [AgentType(typeof(Transform))]
    public class DropItems : ActionTask
    {
        public DropMask Mask;

        public Transform Agent
        {
            get { return this.agent as Transform; }
        }

        protected override void OnExecute()
        {
            Entity entity = this.Agent.GetComponent<Entity>();
            // An agent without an Entity drops at its own position.
            Vector2 posOffset = entity != null ? entity.DropOffset : Vector2.zero;
            SaveSystem.Instance.CurrentSaveProfile.DropManager.DropFromMask(this.Mask, this.Agent.position.XY() + posOffset);
            this.EndAction(true);
        }
    }
}
