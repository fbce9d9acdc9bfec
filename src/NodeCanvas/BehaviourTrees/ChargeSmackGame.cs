/*
 * Hold-to-charge minigame. While any key is held, charge rises by ChargeRate per second up to
 * ChargeMax and rotates Node by that many degrees. On release the action succeeds if the charge
 * reached ChargeThreshold and fails otherwise; with the defaults, a 4.5 s hold passes.
 */
using BELTENIX.UI.Comics;
using NodeCanvas.Framework;
using NodeCanvas.Variables;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.BehaviourTrees
{
	[Category("BELTENIX - Comics")]
	[Description("Charge smack minigame that players need to hold long enough to succeed.")]
	[Name("ChargeSmackGame")]
	public class ChargeSmackGame : ActionTask
	{
		public BBFloat ChargeRate = 10;
		public BBFloat ChargeThreshold = 45;
		public BBFloat ChargeMax = 60;
		public Transform Node;

		private float charge;
		private bool wasCharging;

		protected override void OnExecute()
		{
			charge = 0;
			wasCharging = false;
		}

		protected override void OnUpdate()
		{
			bool charging = Input.anyKey;

			if (charging)
				charge = Mathf.Clamp(charge + ChargeRate * Time.deltaTime, 0, ChargeMax);
			else if (wasCharging)
				if (charge >= ChargeThreshold)
				{
					Audio.PostEvent("Comic04_Rad_11_Success");
					EndAction(true);
				}
				else
				{
					Audio.PostEvent("Comic04_Rad_11_Fail");
					EndAction(false);
				}


			Node.rotation = Quaternion.Euler(0, 0, charge);

			// wasCharging is updated only after the release check, so the release frame still sees
			// the key as held; the charge sound plays only on the press edge.
			if (wasCharging != charging)
			{
				wasCharging = charging;
				if (charging)
					Audio.PostEvent("Comic04_Rad_11_Charge");
			}
		}
	}
}
