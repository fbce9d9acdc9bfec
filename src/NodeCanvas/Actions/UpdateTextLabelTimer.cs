/*
 * Behaviour-tree action that mirrors a blackboard float into a UI Text as seconds. It runs until
 * the graph stops it.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine.UI;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
	[Description("Updates a Text Label's text contents with the specified blackboard timer float.")]
    [Name("Update Text Label Timer")]
	public class UpdateTextLabelTimer : ActionTask {

		public Text TextLabel;

        [BlackboardOnly] public BBFloat TimerValue;

        /// <summary>
        /// OnUpdate writes the label every frame and never calls EndAction, so the task stays
        /// running.
        /// </summary>
        protected override void OnUpdate()
        {
            // The value is formatted to two decimals with an "s" suffix, so 3.14159 becomes
            // "3.14s".
            TextLabel.text = TimerValue.value.ToString("0.00") + "s";
        }
    }
}
