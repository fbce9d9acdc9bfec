/*
 * A component method entry point that calls Audio.PostEvent.
 */
using UnityEngine;

public class AudioForwarder : MonoBehaviour
{
    public void PostEvent(string key)
    {
        Audio.PostEvent(key);
    }
}
