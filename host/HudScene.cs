using BELTENIX.UI.Hud;
using UnityEngine;

namespace Host
{
    /// <summary>The HUD of the Game scene, with its panels.</summary>
    public static class HudScene
    {
        public static Hud Build(Transform parent, Hero hero)
        {
            var go = new GameObject("Hud", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go.AddComponent<Hud>();
        }
    }
}
