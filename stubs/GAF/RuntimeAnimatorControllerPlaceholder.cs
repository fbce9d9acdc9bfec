// TEMPORARY placeholder for Unity's RuntimeAnimatorController, which GAF's getAnimatorController returns: delete this file when the Animator stand-in (UnityEngine) declares it.
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
    }
}
