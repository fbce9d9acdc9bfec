using UnityEngine;

namespace Host
{
    /// <summary>The hero of the Game scene, with the components and fields the scene would set.</summary>
    public static class HeroScene
    {
        public static Hero Build(Transform parent)
        {
            var go = new GameObject("Hero");
            go.transform.SetParent(parent, false);
            return go.AddComponent<Hero>();
        }
    }
}
