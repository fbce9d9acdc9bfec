// Stand-in for Unity's textures, sprites and fonts, as data only: sizes and rects, no pixels. Also the UnityEngine.Audio namespace.
using System;

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public class Texture : Object
    {
        internal int widthValue;
        internal int heightValue;

        public int width => widthValue;

        public int height => heightValue;

        public TextureWrapMode wrapMode { get; set; }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    /// <summary>A texture's size and format; LoadImage reads the size of PNG data and keeps the bytes.</summary>
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            widthValue = width;
            heightValue = height;
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        /// <summary>Stand-in: the bytes last loaded by LoadImage.</summary>
        public byte[] LoadedImage { get; private set; }

        /// <summary>Takes the size from a PNG's IHDR chunk (big-endian width and height at bytes 16 to 23); false for other data.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i]) return false;
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R') return false;
            widthValue = ReadBigEndian(data, 16);
            heightValue = ReadBigEndian(data, 20);
            LoadedImage = data;
            return true;
        }

        private static int ReadBigEndian(byte[] data, int offset)
            => (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
    }

    public enum SpriteMeshType
    {
        FullRect = 0,
        Tight = 1,
    }

    /// <summary>A rect of a texture with a pivot and a scale in pixels per unit.</summary>
    public sealed class Sprite : Object
    {
        private Vector2 normalizedPivot;

        private Sprite() { }

        /// <summary>Null (with an error logged) when the rect does not lie inside the texture, as Unity does.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f, uint extrude = 0,
            SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMin < 0f || rect.yMin < 0f || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError("Could not create sprite " + rect + " from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                normalizedPivot = pivot,
                pixelsPerUnit = pixelsPerUnit,
                border = border,
            };
        }

        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>The rect on the texture: the sprite's rect, as sprites are not packed.</summary>
        public Rect textureRect => rect;

        /// <summary>The pivot in pixels from the rect's bottom-left corner.</summary>
        public Vector2 pivot => Vector2.Scale(normalizedPivot, rect.size);

        public float pixelsPerUnit { get; private set; }

        public Vector4 border { get; private set; }

        /// <summary>The box in local units around the pivot: size = rect size / pixels per unit.</summary>
        public Bounds bounds
        {
            get
            {
                Vector2 size = rect.size / pixelsPerUnit;
                Vector2 center = (rect.size * 0.5f - pivot) / pixelsPerUnit;
                return new Bounds(center, size);
            }
        }
    }

    public enum FontStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldAndItalic = 3,
    }

    public sealed class Font : Object
    {
        public Font() { }

        public Font(string name)
        {
            this.name = name;
        }
    }
}

namespace UnityEngine.Audio
{
    /// <summary>Nothing of UnityEngine.Audio is called; this only makes the namespace exist for `using UnityEngine.Audio;`.</summary>
    internal static class AudioNamespace { }
}
