// Stand-in for the Upsight analytics and content plug-in: calls succeed and are recorded; no content is ever shown.
using System.Collections.Generic;
using UnityEngine;

public static class Upsight
{
    /// <summary>Stand-in: whether init has been called.</summary>
    public static bool Initialized { get; private set; }

    /// <summary>Stand-in: how many times requestAppOpen has been called.</summary>
    public static int AppOpenRequests { get; private set; }

    /// <summary>Stand-in: the placement of every content request, in order.</summary>
    public static readonly List<string> ContentRequests = new List<string>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.ResetHooks.Add(() =>
        {
            Initialized = false;
            AppOpenRequests = 0;
            ContentRequests.Clear();
        });
    }

    public static void init(string appToken, string appSecret, string gcmProjectNumber)
    {
        Initialized = true;
    }

    public static void requestAppOpen()
    {
        AppOpenRequests++;
    }

    public static void sendContentRequest(string placementID, bool showsOverlayImmediately, bool shouldAnimate, Dictionary<string, object> dimensions)
    {
        ContentRequests.Add(placementID);
        Debug.Log("Upsight: content request " + placementID);
    }
}
