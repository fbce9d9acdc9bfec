/*
 * A static wrapper over the Wwise sound engine. It loads the init bank and remembers the last
 * music and ambiance keys so ResumeGameplayAudio can post them again. Every post, RTPC or switch
 * with a null or empty key logs an error instead of reaching the engine. Events posted without an
 * object go to BeltenixGame's object, or to null when there is no instance.
 */
using UnityEngine;

public static class Audio
{
    static string musicKey;
    static string ambianceKey;

    public static void Initialize()
    {
        uint bankID;
        AkSoundEngine.LoadBank("Init.bnk", -1, out bankID);
        // Clamps the core count to the range 0 to 16, e.g. 24 cores send 16.
        SetRTPC("Number_Of_CPUS", Mathf.Clamp(SystemInfo.processorCount, 0, 16));
    }

	public static void PlayMusic(string key)
	{
		musicKey = key;
		PostEvent(key);
	}

	public static void PlayAmbiance(string key)
	{
		ambianceKey = key;
		PostEvent(key);
	}

	/// <summary>
	/// If PlayMusic or PlayAmbiance was never called, the null key only logs an error.
	/// </summary>
	public static void ResumeGameplayAudio()
	{
		PostEvent(musicKey);
		PostEvent(ambianceKey);
	}

	public static void PostEvent(string key)
	{
		if(BELTENIX.BeltenixGame.Instance != null)
		{
			PostEvent(key, BELTENIX.BeltenixGame.Instance.gameObject);
		}
		else
		{
			PostEvent(key, null);
		}
	}

	public static void PostEvent(string key, GameObject gameObject)
	{
        if (!string.IsNullOrEmpty(key))
        {
            AkSoundEngine.PostEvent(key, gameObject);
        }
        else
        {
            Debug.LogError("Attempting to Audio.PostEvent() with a null or empty key");
        }
    }

	public static void SetRTPC(string key, float value, GameObject gameObject = null)
	{
		if (!string.IsNullOrEmpty(key))
        {
            AkSoundEngine.SetRTPCValue(key, value, gameObject);
        }
        else
        {
            Debug.LogError("Attempting to Audio.SetRTPC() with a null or empty key");
        }
    }

    public static void SetSwitch(string key, string value, GameObject gameObject)
    {
        if (!string.IsNullOrEmpty(key))
        {
            AkSoundEngine.SetSwitch(key, value, gameObject); 
        }
        else
        {
            Debug.LogError("Attempting to Audio.SetSwitch() with a null or empty key");
        }
    }
}
