/*
 * Raises one of two events with the string key it is given; when no handler is subscribed, each
 * method does nothing.
 */
using UnityEngine;

public class AnimationTriggerHandler : MonoBehaviour
{
    public delegate void AnimationTriggerDelegate(string key);
    public event AnimationTriggerDelegate OnTrigger;
    public event AnimationTriggerDelegate OnPostSoundEvent;

    void Trigger(string key)
    {
        if(OnTrigger != null)
        {
            OnTrigger(key);
        }
    }
    void PostSoundEvent(string key)
    {
        if(OnPostSoundEvent != null)
        {
            OnPostSoundEvent(key);
        }
    }
}
