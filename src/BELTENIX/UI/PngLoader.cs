/*
 * Builds the sprite for the Image on this object when enabled, and releases it when disabled. The
 * texture is loaded from Resources under the folder of the static ActiveVariant, either by
 * decoding PNG bytes stored as a TextAsset or by loading an imported Texture2D. The sprite rect,
 * pixels per unit and border are authored against a texture at TextureScaleFactor and are rescaled
 * to the variant's ScaleFactor. ActiveVariant must be assigned before any loader is enabled, and
 * the mode used to load must still hold when unloading.
 */
using BELTENIX;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    [RequireComponent(typeof(Image))]
    public class PngLoader : MonoBehaviour
    {
        /// <summary>
        /// Path below the variant folder, including the extension, which is stripped only in
        /// Texture mode.
        /// </summary>
        [HideInInspector] public string TexturePath;
        [HideInInspector] public Rect SpriteRect;
        [HideInInspector] public Vector2 SpritePivot;
        [HideInInspector] public float SpritePixelsPerUnit;
        [HideInInspector] public Vector4 SpriteBorder;
        /// <summary>
        /// Scale of the texture that SpriteRect, pivot units and SpriteBorder were measured on;
        /// CreateSprite divides the variant scale by it.
        /// </summary>
        [HideInInspector] public float TextureScaleFactor;

        public enum Mode { Png, Texture }
        [HideInInspector] public Mode AssetMode;

        /// <summary>
        /// HD assets are expected at twice the pixel size of SD assets.
        /// </summary>
        public static readonly PngVariant HDVariant = new PngVariant()
        {
            Path = "HD/",
            ScaleFactor = 2.0f,
        };
        
        public static readonly PngVariant SDVariant = new PngVariant()
        {
            Path = "SD/",
            ScaleFactor = 1.0f,
        };

        /// <summary>
        /// Static and shared by every loader; it is read again on each load.
        /// </summary>
        public static PngVariant ActiveVariant;

        void OnEnable()
        {
            var image = GetComponent<Image>();
            LoadSprite(image);
        }

        void OnDisable()
        {
            var image = GetComponent<Image>();
            UnloadSprite(image);
        }

        void LoadSprite(Image image)
        {
            string resource_path = ActiveVariant.Path + TexturePath;

            Texture2D texture;
            if (AssetMode == Mode.Png)
            {
                texture = LoadPng(resource_path);
            }
            else
            {
                // Resources.Load paths take no extension, so "HD/icons/star.png" becomes
                // "HD/icons/star"; Png mode passes the name unchanged.
                resource_path = resource_path.Substring(0, resource_path.LastIndexOf('.'));
                texture = LoadTexture(resource_path);
            }

            image.sprite = CreateSprite(texture);
        }

        void UnloadSprite(Image image)
        {
            if (AssetMode == Mode.Png)
            {
                // PNG textures are created here with new Texture2D, so they are destroyed; Texture
                // mode textures belong to Resources and are unloaded instead.
                Destroy(image.sprite.texture);
            }
            else
            {
                Resources.UnloadAsset(image.sprite.texture);
            }

            // The sprite came from Sprite.Create, so this component destroys it as well.
            Destroy(image.sprite);
            image.sprite = null;
        }

        Sprite CreateSprite(Texture2D texture)
        {
            // With HD active (2.0) and TextureScaleFactor 1 the factor is 2, so pixels per unit
            // 100 becomes 200 and a border of 4 on each side becomes 8.
            float scale_factor = ActiveVariant.ScaleFactor / TextureScaleFactor;
            
            Rect scaled_sprite_rect = MathUtil.ScaleRect(SpriteRect, scale_factor);
            // Width and height are clamped so the rect stays inside the texture; a scaled xMin of
            // 60 and width 10 on a 64-wide texture gives width 4.
            scaled_sprite_rect = new Rect
            (
                scaled_sprite_rect.xMin,
                scaled_sprite_rect.yMin,
                Mathf.Clamp(scaled_sprite_rect.width, 0, texture.width - scaled_sprite_rect.xMin),
                Mathf.Clamp(scaled_sprite_rect.height, 0, texture.height - scaled_sprite_rect.yMin)
            );
            float scaled_pixels_per_unit = SpritePixelsPerUnit * scale_factor;
            Vector4 scaled_border = SpriteBorder * scale_factor;
            return Sprite.Create(texture, scaled_sprite_rect, SpritePivot,
                scaled_pixels_per_unit, 0, SpriteMeshType.FullRect, scaled_border);
        }

        Texture2D LoadPng(string resourcePath)
        {
            // The PNG is stored as raw bytes in a TextAsset and decoded at runtime.
            var text_asset = Resources.Load<TextAsset>(resourcePath);

            // Create a default size, the actual size will be replaced upon loading texture data
            var texture = new Texture2D(1, 1, TextureFormat.ARGB32, false)
            {
                wrapMode = TextureWrapMode.Clamp,
            };

            // Decode texture data and replace existing texture
            texture.LoadImage(text_asset.bytes);

            // Unload text asset since we don't need it anymore
            Resources.UnloadAsset(text_asset);

            return texture;
        }

        Texture2D LoadTexture(string resourcePath)
        {
            // Returns the imported asset itself, which UnloadSprite later releases through
            // Resources.
            return Resources.Load<Texture2D>(resourcePath);
        }
    }
}
