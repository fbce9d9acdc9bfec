/*
 * Receives string messages from the native ad layer and rebroadcasts each recognised one as a
 * static C# event. Awake passes this GameObject's name and the handler's method name to
 * FreeWheel.Init, so messages are routed back to onFreeWheelMessage by name. Subscribers attach to
 * the static events, and SetServerInfo configures requests without needing an instance.
 */
using UnityEngine;

public class FreeWheelAdCallback : MonoBehaviour
{
    public const long SHOW_DURATION_THRESHOLD_IN_MILLISECONDS = 1000L;

    public static event System.Action AdRequestStarted;

    public static event System.Action AdRequestEnded;

    public static event System.Action AdRequestFailed;

    public static event System.Action AdSlotLoaded;

    public static event System.Action AdShowStarted;

    public static event System.Action AdShowEnded;

    public static event System.Action AdError;

    private void Awake()
    {
        // The method name string must match onFreeWheelMessage exactly, or messages will not be
        // routed back.
        FreeWheel.Init(base.gameObject.name, "onFreeWheelMessage");
    }

    public static void SetServerInfo(bool isLoading)
    {
        // When isLoading is true, "_loading" is appended to the site section id; otherwise the id
        // is unchanged.
        FreeWheel.SetServerInfo("http://bea4.v.fwmrm.net", 0, "YOUR_PROFILE_ID", "YOUR_SITE_SECTION_ID" + (isLoading ? "_loading" : string.Empty), "YOUR_VIDEO_ASSET_ID");
    }

    public void onFreeWheelMessage(string msg)
    {
        Debug.Log("FreeWheel: " + msg);
        // Matching is exact and case-sensitive; any other message is only logged.
        switch (msg)
        {
            case "REQUEST_STARTED":
                // The null check skips raising an event that has no subscribers, which would
                // otherwise throw a NullReferenceException.
                if (AdRequestStarted != null)
                {
                    AdRequestStarted();
                }
                break;

            case "REQUEST_ENDED":
                if (AdRequestEnded != null)
                {
                    AdRequestEnded();
                }
                break;

            case "REQUEST_FAILED":
                if (AdRequestFailed != null)
                {
                    AdRequestFailed();
                }
                break;

            case "SLOT_LOADED":
                if (AdSlotLoaded != null)
                {
                    AdSlotLoaded();
                }
                break;

            case "SHOW_STARTED":
                if (AdShowStarted != null)
                {
                    AdShowStarted();
                }
                break;

            case "SHOW_ENDED":
                if (AdShowEnded != null)
                {
                    AdShowEnded();
                }
                break;

            case "ERROR":
                if (AdError != null)
                {
                    AdError();
                }
                break;
        }
    }
}
