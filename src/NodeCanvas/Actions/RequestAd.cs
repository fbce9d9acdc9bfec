/*
 * Behaviour-tree action that asks the ad service for an ad without showing it. It ends at once
 * when an ad is already loaded or when WaitUntilDone is off. Otherwise it stays running until a
 * slot-loaded or error event ends it.
 */
using NodeCanvas.Framework;
using ParadoxNotion.Design;
using UnityEngine;

namespace NodeCanvas.Actions
{
	[Category("FreeWheel")]
	[Description("Make a request for an ad, but don't display it.")]
	[Name("Request Ad")]
	public class RequestAd : ActionTask
	{
		public bool WaitUntilDone = false;

		protected override void OnAwake ()
		{
			base.OnAwake ();
			// The handlers are attached once in OnAwake and detached in OnDestroy, because these
			// are static events that would otherwise keep the task referenced.
			FreeWheelAdCallback.AdSlotLoaded += FreeWheelAdCallback_AdSlotLoaded;
			FreeWheelAdCallback.AdRequestFailed += FreeWheelAdCallback_AdError;
			FreeWheelAdCallback.AdError += FreeWheelAdCallback_AdError;
		}

		protected void OnDestroy ()
		{
			FreeWheelAdCallback.AdSlotLoaded -= FreeWheelAdCallback_AdSlotLoaded;
			FreeWheelAdCallback.AdRequestFailed -= FreeWheelAdCallback_AdError;
			FreeWheelAdCallback.AdError -= FreeWheelAdCallback_AdError;
		}

		protected override void OnExecute ()
		{
			FreeWheelAdCallback.SetServerInfo (false);
			if (FreeWheel.IsReadyToPlayAds ())
				EndAction (true);		// Already have ads; can send back flow
			else
			{
				FreeWheel.RequestAds ();	// Will request a new ad
				// With WaitUntilDone off, the request is left in flight and the flow continues
				// with success.
				if (!WaitUntilDone)
					EndAction (true);	// Send back OK
			}
		}

		// Ad Manager Callbacks

		private void FreeWheelAdCallback_AdSlotLoaded ()
		{
			EndAction (true);
		}

		/// <summary>
		/// Request failure and ad error share this handler, so both end the action with failure.
		/// </summary>
		private void FreeWheelAdCallback_AdError ()
		{
			EndAction (false);
		}
	}
}
