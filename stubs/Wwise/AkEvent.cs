// Stand-in for Wwise's AkEvent component: posts its event to the stand-in sound engine when handled.
using UnityEngine;

public class AkEvent : MonoBehaviour
{
    /// <summary>The Wwise event this component posts.</summary>
    public string eventName = "";

    /// <summary>When set, HandleEvent posts on the object it is given instead of this component's own.</summary>
    public bool useOtherObject;

    public virtual void HandleEvent(GameObject in_gameObject)
    {
        GameObject target = useOtherObject && in_gameObject != null ? in_gameObject : gameObject;
        AkSoundEngine.PostEvent(eventName, target);
    }
}
