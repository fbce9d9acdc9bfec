// Stand-in for the Wwise sound engine (AkSoundEngine, AkBankManager): no sound device; every call succeeds and is recorded for the host and the tests.
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_NotImplemented = 0,
    AK_Success = 1,
    AK_Fail = 2,
}

/// <summary>Not part of Wwise: one event posted to the stand-in sound engine.</summary>
public sealed class AkPostedEvent
{
    public string EventName;
    public GameObject GameObject;
    public float Time;
    public uint PlayingID;

    public override string ToString() => EventName + " on " + (GameObject == null ? "(none)" : GameObject.name);
}

public static class AkSoundEngine
{
    /// <summary>Stand-in: every event posted, in order.</summary>
    public static readonly List<AkPostedEvent> PostedEvents = new List<AkPostedEvent>();

    /// <summary>Stand-in: the last value set for each RTPC (whatever the game object).</summary>
    public static readonly Dictionary<string, float> RTPCValues = new Dictionary<string, float>();

    /// <summary>Stand-in: the last state set for each switch group (whatever the game object).</summary>
    public static readonly Dictionary<string, string> Switches = new Dictionary<string, string>();

    /// <summary>Stand-in: the banks loaded now, in load order.</summary>
    public static readonly List<string> LoadedBanks = new List<string>();

    private static uint nextPlayingID;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.ResetHooks.Add(ClearRecords);
    }

    /// <summary>Stand-in: forgets every recorded call.</summary>
    public static void ClearRecords()
    {
        PostedEvents.Clear();
        RTPCValues.Clear();
        Switches.Clear();
        LoadedBanks.Clear();
        nextPlayingID = 0;
    }

    /// <summary>Stand-in: whether an event of that name has been posted (on that object, if one is given).</summary>
    public static bool WasPosted(string eventName, GameObject gameObject = null)
        => PostedEvents.Exists(e => e.EventName == eventName && (gameObject == null || e.GameObject == gameObject));

    public static AKRESULT LoadBank(string in_pszString, int in_memPoolId, out uint out_bankID)
    {
        out_bankID = BankID(in_pszString);
        AddBank(in_pszString);
        return AKRESULT.AK_Success;
    }

    public static uint PostEvent(string in_pszEventName, GameObject in_gameObjectID)
    {
        uint id = ++nextPlayingID;
        PostedEvents.Add(new AkPostedEvent { EventName = in_pszEventName, GameObject = in_gameObjectID, Time = UnityEngine.Time.time, PlayingID = id });
        return id;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID)
    {
        RTPCValues[in_pszRtpcName] = in_value;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetSwitch(string in_pszSwitchGroup, string in_pszSwitchState, GameObject in_gameObjectID)
    {
        Switches[in_pszSwitchGroup] = in_pszSwitchState;
        return AKRESULT.AK_Success;
    }

    internal static void AddBank(string name)
    {
        if (!LoadedBanks.Contains(name)) LoadedBanks.Add(name);
    }

    internal static void RemoveBank(string name)
    {
        LoadedBanks.Remove(name);
    }

    private static uint BankID(string name)
    {
        uint hash = 2166136261;
        foreach (char c in name.ToLowerInvariant()) hash = (hash ^ c) * 16777619;
        return hash;
    }
}

public static class AkBankManager
{
    public static void LoadBank(string name) => AkSoundEngine.AddBank(name);

    public static void UnloadBank(string name) => AkSoundEngine.RemoveBank(name);
}
