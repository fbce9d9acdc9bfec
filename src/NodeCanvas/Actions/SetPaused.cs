/*
 * Behaviour-tree action that pushes a pause with the chosen flags onto the game's pause stack, or
 * resumes it, then succeeds immediately.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
    [Description("Pauses or resumes gameplay.")]
    [Name("Set Paused")]
    public class SetPaused : ActionTask {
        public enum Mode
        {
            Pause,
            Resume,
        }

        public Mode PauseMode = Mode.Pause;
        public BELTENIX.PauseFlags PauseFlags = BELTENIX.PauseFlags.All;

		protected override string info
		{
			// The flags appear in the label only in Pause mode, because Resume does not use them.
			get { return PauseMode == Mode.Pause ? "Pause " + PauseFlags.ToString() : "Resume"; }
		}

		protected override void OnExecute()
        {
            if(PauseMode == Mode.Pause)
            {
                BELTENIX.PauseStack.Instance.Pause(PauseFlags);
            }
            else
            {
                // Resume takes no flags, so PauseFlags is ignored in this mode.
                BELTENIX.PauseStack.Instance.Resume();
            }

            EndAction(true);
        }
	}
}
