/*
 * Behaviour-tree action that sets the gameplay camera's mode, what it follows and whether its
 * post-process effect is on, then succeeds in the same call.
 */
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;

namespace NodeCanvas.Actions 
{
    [Category("BELTENIX - Comics")]
	[Description("Change the camera mode")]
    [Name("Set Camera Mode")]
    public class SetCameraMode : ActionTask {
        public BBGameObject Target;

        public bool Blurry = false;
		public CameraMode CameraMode = CameraMode.Gameplay;
        
		protected override string info
		{
			get { return "Camera: " + CameraMode.ToString(); }
		}

		protected override void OnExecute() {
            var gameplay = BELTENIX.Gameplay.Instance;

            gameplay.CameraController.Mode = CameraMode;
            // An empty Target variable makes the camera follow the hero's transform instead.
            gameplay.CameraController.Target = Target.isNull ? gameplay.Hero.transform : Target.value.transform;
            // Blurry only enables or disables the CameraPostProcess component on the camera
            // controller's object.
            gameplay.CameraController.GetComponent<CameraPostProcess>().enabled = Blurry;

            EndAction(true);
		}
	}
}
