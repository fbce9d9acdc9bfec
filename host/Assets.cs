/*
 * Registers blank prefabs and sprites under the resource paths the game loads by, each carrying
 * only the component its callers fetch from it, and builds blank sprites of any size on request.
 */
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>Art the code loads by path: blank placeholders (no art exists here).</summary>
        private static readonly string[] PlaceholderPrefabs =
        {
            "Prefabs/Effects/ThrowImpactUnderlayEffect",
            "Prefabs/Entities/SuperExplosion",
        };

        static partial void RegisterAssets()
        {
            // Each prefab takes the path's last segment as its name, so
            // "Prefabs/Entities/SuperExplosion" becomes "SuperExplosion".
            foreach (var path in PlaceholderPrefabs)
                Resources.Register(path, Engine.NewPrefab(System.IO.Path.GetFileName(path)));
            var pickUpEffect = Engine.NewPrefab("PickUpEffect");
            // These three each get the one component callers look for; the GameObject, not the
            // component, is what gets registered.
            Resources.Register("Prefabs/Effects/PickUpEffect", pickUpEffect.AddComponent<ParticleSystem>().gameObject);
            var ring = Engine.NewPrefab("NpcInteractionRing");
            Resources.Register("Prefabs/Effects/NpcInteractionRing", ring.AddComponent<SpriteRenderer>().gameObject);
            var exclamation = Engine.NewPrefab("Exclamation");
            exclamation.AddComponent<tk2dSprite>();
            exclamation.AddComponent<tk2dAnimationAdapter>();
            Resources.Register("Prefabs/Effects/Exclamation", exclamation);
            Resources.Register("Loading/Loading_BG", BlankSprite("Loading_BG"));
            Resources.Register("Loading/Loading_BG_New", BlankSprite("Loading_BG_New"));
        }

        /// <summary>Missing art: a blank sprite of that size in pixels (100 pixels per unit).</summary>
        public static Sprite BlankSprite(string name, int width = 100, int height = 100)
        {
            // Sprite.Create defaults to 100 pixels per unit, so the default 100 by 100 texture is
            // one unit square, pivoted at its centre.
            var sprite = Sprite.Create(new Texture2D(width, height), new Rect(0f, 0f, width, height), new Vector2(0.5f, 0.5f));
            sprite.name = name;
            return sprite;
        }
    }
}
