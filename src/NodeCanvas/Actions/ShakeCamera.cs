/*
 * Shakes the gameplay camera at the controller's default strength for Duration seconds, 0.25
 * unless set, and succeeds at once without waiting for the shake to end.
 */
using BELTENIX;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions
{
	[Category("BELTENIX - Comics")]
	[Description("Shake the gameplay camera.")]
	[Name("Shake Camera")]
	public class ShakeCamera : ActionTask
	{
		protected override string info
		{
			get { return "Shake Camera"; }
		}

		public BBFloat Duration = 0.25f;
		
		protected override void OnExecute()
		{
			Gameplay.Instance.CameraController.Shake(CameraController.SHAKE_STRENGTH_DEFAULT, Duration);
			EndAction(true);
		}
	}
}
