/*
 * Behaviour-tree action that moves the wipe center of the WipeMesh component on a
 * blackboard-selected object, then succeeds immediately.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
    [Description("Update the wipe center of a wipe mesh.")]
    [Name("Set Wipe Mesh Center")]
    public class SetWipeMeshCenter : ActionTask {
        public BBGameObject WipeMesh;
        public BBVector NewCenter = Vector3.zero;
        
		protected override string info
		{
			// The label reads the variable's value directly, adding the object name only when it
			// is set.
			get { return "Set Wipe Mesh Center" + (WipeMesh.value != null ? " - " + WipeMesh.value.name : string.Empty); }
		}

		protected override void OnExecute() {
            // The component is looked up on each execution, so the variable may point at a
            // different object between runs.
            var wipeMesh = WipeMesh.value.GetComponent<BELTENIX.WipeMesh>();
            wipeMesh.WipeCenter = NewCenter.value;
            EndAction(true);
		}
	}
}
