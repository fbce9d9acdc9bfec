/*
 * Spawns a wipe mesh from a prefab, centres it on the main camera, stores it in a blackboard
 * variable and plays a named animation on it. OnExecute sets up the instance and caches its
 * Animator for OnUpdate. OnUpdate ends the action once that clip has played through, unless
 * WaitUntilDone is off, in which case the action already ended in OnExecute.
 */
using BELTENIX;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Name("Create Wipe Mesh")]
	[Description("Creates, places and runs a wipe mesh on the main camera.")]
	[Category("BELTENIX - Comics")]
	public class CreateWipeMesh : ActionTask
	{
		protected override string info
		{
			get { return "Create Wipe Mesh" + (WipeMeshPrefab != null ? " - " + WipeMeshPrefab.name : string.Empty); }
		}

		public WipeMesh WipeMeshPrefab;
		public AnimationClip WipeAnimation;
		public bool WaitUntilDone = true;

		public float InitialScale = 2;

		public BBGameObject SaveWipeMeshAs = new BBGameObject { blackboardOnly = true };

		private Animator animator;

		protected override void OnExecute()
		{
			var instance = Instantiate(WipeMeshPrefab, Vector3.zero, Quaternion.identity) as WipeMesh;
			instance.WipeScale = InitialScale;
			// Parenting keeps the world position; zeroing the local position afterwards puts the
			// mesh exactly at the camera's origin.
			instance.transform.SetParent(Camera.main.transform, true);
			instance.transform.localPosition = Vector3.zero;
			SaveWipeMeshAs.value = instance.gameObject;

			animator = instance.GetComponent<Animator>();
			animator.Play(WipeAnimation.name);

			if (!WaitUntilDone)
				EndAction(true);
		}

		protected override void OnUpdate()
		{
			var state = animator.GetCurrentAnimatorStateInfo(0);
			// The clip length is divided by animator speed, so a 1.5 s clip at speed 2 ends the
			// action after 0.75 s of elapsed time.
			if (WaitUntilDone && state.IsName(WipeAnimation.name) && elapsedTime >= state.length / animator.speed)
				EndAction(true);
		}
	}
}
