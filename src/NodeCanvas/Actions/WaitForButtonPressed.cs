/*
 * Adds a click listener to the assigned uGUI button when started and succeeds on the first click;
 * OnStop removes that listener.
 */
using UnityEngine;
using UnityEngine.UI;
using NodeCanvas.Framework;
using UnityEngine.Events;

namespace NodeCanvas.Actions
{
    [Category("BELTENIX - Quests")]
    [Name("Wait For Button Pressed")]
	[Description("Waits until the given uGUI button is pressed.")]
    public class WaitForButtonPressed : ActionTask
    {
        public Button Button;

        protected override string info {
            get { return "Wait For " + (Button != null ? Button.name : "Button") + " Pressed"; }
        }

        protected override void OnExecute()
        {
            // With no button assigned nothing subscribes, so the action keeps running until it is
            // stopped from outside.
            if (Button != null)
            {
                Button.onClick.AddListener(OnButtonPressed);
            }
        }

        protected override void OnStop()
        {
            if (Button != null)
            {
                Button.onClick.RemoveListener(OnButtonPressed);
            }
        }

        void OnButtonPressed()
        {
            EndAction(true);
        }
    }
}
