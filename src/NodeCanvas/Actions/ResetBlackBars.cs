/*
 * Behaviour-tree action that moves the HUD black bars back to zero over Duration. It either waits
 * for the move to finish or ends immediately.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
    [Category("BELTENIX - Comics")]
    [Description("Resets the black bars on the HUD to zero.")]
    [Name("Reset Black Bars")]
    public class ResetBlackBars : ActionTask {
        public BBFloat Duration = 0f;
        public bool WaitUntilDone = true;

        protected override string info
        {
            // The label shows the duration to two decimals, so 0.5 reads "Reset Black Bars -
            // 0.50".
            get { return "Reset Black Bars" + (Duration != null ? " - " + Duration.value.ToString("0.00") : string.Empty); }
        }


        protected override void OnExecute () {
            // Only the waiting branch passes OnResetDone, so the action stays running until the
            // transition reports completion. The other branch passes null and succeeds at once.
            if (WaitUntilDone)
                BELTENIX.BeltenixGame.Instance.Transitions.MoveBlackBars (0f, Duration, OnResetDone);
            else
            {
                BELTENIX.BeltenixGame.Instance.Transitions.MoveBlackBars (0f, Duration, null);
                EndAction (true);
            }
        }

        void OnResetDone ()
        {
            EndAction (true);
        }
    }
}
