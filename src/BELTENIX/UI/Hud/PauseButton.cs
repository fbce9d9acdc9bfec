using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
	// Adds notification capabilities to the pause button.
	// Requires an Animator to drive the notifications and AnimationTriggerHandler to end them.
	[RequireComponent(typeof(Animator))]
	[RequireComponent(typeof(AnimationTriggerHandler))]
	public class PauseButton : MonoBehaviour 
	{
		// Ref to notification graphic
		public Image Notification;

		// Returns true if the notification is showing or playing
		public bool IsNotificationShowing { get; private set; }

		// Callbacks
		void Start()
		{
			GetComponent<AnimationTriggerHandler>().OnTrigger += OnTrigger;
			IsNotificationShowing = false;
		}

		private void OnTrigger(string key)
		{
			// The Done trigger clears a showing notification. After the clear animation's own Done,
			// ClearNotification finds nothing showing and does nothing.
			if(key == "Done" && IsNotificationShowing)
			{
				ClearNotification();
			}
		}

		// Play the notification
		public void SetNotification()
		{
			Audio.PostEvent("Pause_Button_Notification");
			IsNotificationShowing = true;
			GetComponent<Animator>().Play("PauseButtonNotification");
		}

		// Clear a previously set notification.
		public void ClearNotification()
		{
			// Guarded so the clear animation only plays once after a notification was set.
			if(IsNotificationShowing)
			{
				IsNotificationShowing = false;
				GetComponent<Animator>().Play("PauseButtonNotificationClear");
			}
		}
	}
}
