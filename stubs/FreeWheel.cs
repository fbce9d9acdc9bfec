// Stand-in for the FreeWheel ad plug-in: no ad is ever ready unless a test or the host says so (SetAdReady); calls are recorded, and the plug-in's messages reach the callback object on the next frame.
using System.Collections.Generic;
using UnityEngine;

public static class FreeWheel
{
    private static string callbackObjectName;
    private static string callbackMethodName;
    private static bool adReady;
    private static readonly List<(string message, int frame)> pendingMessages = new List<(string, int)>();

    /// <summary>Stand-in: every call made, in order, e.g. "Init(Global,onFreeWheelMessage)", "RequestAds", "ShowAds".</summary>
    public static readonly List<string> Calls = new List<string>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.UpdateHooks.Add(DeliverPending);
        Engine.ResetHooks.Add(() =>
        {
            callbackObjectName = null;
            callbackMethodName = null;
            adReady = false;
            pendingMessages.Clear();
            Calls.Clear();
        });
    }

    /// <summary>Stand-in only: makes an ad ready (or not). Showing an ad uses it up.</summary>
    public static void SetAdReady(bool ready) { adReady = ready; }

    /// <summary>
    /// Stand-in only: delivers a plug-in message ("SLOT_LOADED", "SHOW_ENDED", "ERROR", ...) to the callback object now.
    /// The stand-in never ends a shown ad by itself: the test or the host sends "SHOW_ENDED" when the ad has played.
    /// </summary>
    public static void Send(string message)
    {
        if (callbackObjectName == null) return;
        var target = GameObject.Find(callbackObjectName);
        if (target != null) target.SendMessage(callbackMethodName, message, SendMessageOptions.DontRequireReceiver);
    }

    public static void Init(string gameObjectName, string methodName)
    {
        Calls.Add("Init(" + gameObjectName + "," + methodName + ")");
        callbackObjectName = gameObjectName;
        callbackMethodName = methodName;
    }

    public static void SetServerInfo(string serverUrl, int networkId, string profileId, string siteSectionId, string videoAssetId)
    {
        Calls.Add("SetServerInfo(" + serverUrl + "," + networkId + "," + profileId + "," + siteSectionId + "," + videoAssetId + ")");
    }

    public static bool IsReadyToPlayAds() => adReady;

    /// <summary>Next frame: "REQUEST_STARTED", then "SLOT_LOADED" if an ad is ready by then, else "REQUEST_FAILED" (there is no network).</summary>
    public static void RequestAds()
    {
        Calls.Add("RequestAds");
        pendingMessages.Add(("REQUEST_STARTED", Time.frameCount));
        pendingMessages.Add(("REQUEST_RESULT", Time.frameCount));
    }

    /// <summary>With an ad ready: uses it up and sends "SHOW_STARTED" next frame. Without one: sends "ERROR" next frame.</summary>
    public static void ShowAds()
    {
        Calls.Add("ShowAds");
        pendingMessages.Add((adReady ? "SHOW_STARTED" : "ERROR", Time.frameCount));
        adReady = false;
    }

    private static void DeliverPending()
    {
        var batch = pendingMessages.FindAll(p => p.frame < Time.frameCount).ConvertAll(p => p.message);
        pendingMessages.RemoveAll(p => p.frame < Time.frameCount);
        foreach (var message in batch)
            Send(message == "REQUEST_RESULT" ? (adReady ? "SLOT_LOADED" : "REQUEST_FAILED") : message);
    }
}
