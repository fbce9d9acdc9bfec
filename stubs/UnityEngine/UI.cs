// Stand-in for Unity's canvas types (Canvas, CanvasGroup, CanvasRenderer, RenderMode) and the graphics of UnityEngine.UI (Graphic, Image, Text, Outline, CanvasScaler) as data.
using System;
using System.Text.RegularExpressions;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay = 0,
        ScreenSpaceCamera = 1,
        WorldSpace = 2,
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; } = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public float planeDistance { get; set; } = 100f;
        public bool pixelPerfect { get; set; }

        /// <summary>
        /// Empty body, unlike Unity, which runs the pending canvas and layout updates at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    public sealed class CanvasRenderer : Component
    {
        private float alpha = 1f;
        private Color color = Color.white;

        public float GetAlpha() => alpha;
        public void SetAlpha(float value) { alpha = value; }
        public Color GetColor() => color;
        public void SetColor(Color value) { color = value; }
    }

    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1,
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1,
    }

    /// <summary>
    /// Stand-in: no glyphs are laid out. The line count is estimated plainly: a character is half the font size wide,
    /// lines wrap at spaces (a word longer than a line takes as many lines as it fills), and each newline starts a line.
    /// </summary>
    public sealed class TextGenerator
    {
        private readonly Text owner;

        internal TextGenerator(Text owner) { this.owner = owner; }

        public int lineCount => owner.EstimateLineCount();
    }
}

namespace UnityEngine.UI
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultUI;

        [SerializeField] private Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        /// <summary>The shared material a graphic draws with while none is set.</summary>
        public static Material defaultGraphicMaterial
        {
            get
            {
                if (s_DefaultUI == null)
                {
                    s_DefaultUI = (Material)Activator.CreateInstance(typeof(Material), true);
                    s_DefaultUI.name = "Default UI Material";
                }
                return s_DefaultUI;
            }
        }

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public virtual bool raycastTarget
        {
            get => m_RaycastTarget;
            set => m_RaycastTarget = value;
        }

        public RectTransform rectTransform => transform as RectTransform;

        /// <summary>The nearest canvas in the parents.</summary>
        public Canvas canvas => GetComponentInParent<Canvas>();

        /// <summary>
        /// Both are empty, so nothing is queued for a rebuild. In Unity they mark the graphic for
        /// layout, mesh and material updates.
        /// </summary>
        public virtual void SetAllDirty() { }
        public virtual void SetVerticesDirty() { }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple = 0,
            Sliced = 1,
            Tiled = 2,
            Filled = 3,
        }

        public enum FillMethod
        {
            Horizontal = 0,
            Vertical = 1,
            Radial90 = 2,
            Radial180 = 3,
            Radial360 = 4,
        }

        [SerializeField] private Sprite m_Sprite;
        [NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1f;

        public Sprite sprite
        {
            get => m_Sprite;
            set => m_Sprite = value;
        }

        /// <summary>Shown instead of sprite while set; reads back the sprite shown.</summary>
        public Sprite overrideSprite
        {
            get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite;
            set => m_OverrideSprite = value;
        }

        public Type type
        {
            get => m_Type;
            set => m_Type = value;
        }

        public bool preserveAspect
        {
            get => m_PreserveAspect;
            set => m_PreserveAspect = value;
        }

        public FillMethod fillMethod
        {
            get => m_FillMethod;
            set => m_FillMethod = value;
        }

        /// <summary>Kept between 0 and 1.</summary>
        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }

        /// <summary>Sizes the rect to the shown sprite's size in pixels (anchors collapsed to anchorMin, as Unity does).</summary>
        public void SetNativeSize()
        {
            Sprite shown = overrideSprite;
            if (shown == null || rectTransform == null) return;
            rectTransform.anchorMax = rectTransform.anchorMin;
            // The size is the sprite rect in pixels, ignoring the pixels-per-unit ratio that Unity
            // divides by. The result matches Unity's only where that ratio is 1.
            rectTransform.sizeDelta = shown.rect.size;
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private bool m_BestFit;
        [SerializeField] private int m_MinSize = 10;
        [SerializeField] private int m_MaxSize = 40;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private HorizontalWrapMode m_HorizontalOverflow = HorizontalWrapMode.Wrap;
        [SerializeField] private VerticalWrapMode m_VerticalOverflow = VerticalWrapMode.Truncate;
        [NonSerialized] private TextGenerator m_Generator;

        public virtual string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public Font font
        {
            get => m_Font;
            set => m_Font = value;
        }

        public int fontSize
        {
            get => m_FontSize;
            set => m_FontSize = value;
        }

        public FontStyle fontStyle
        {
            get => m_FontStyle;
            set => m_FontStyle = value;
        }

        public TextAnchor alignment
        {
            get => m_Alignment;
            set => m_Alignment = value;
        }

        public bool resizeTextForBestFit
        {
            get => m_BestFit;
            set => m_BestFit = value;
        }

        public int resizeTextMinSize
        {
            get => m_MinSize;
            set => m_MinSize = value;
        }

        public int resizeTextMaxSize
        {
            get => m_MaxSize;
            set => m_MaxSize = value;
        }

        public bool supportRichText
        {
            get => m_RichText;
            set => m_RichText = value;
        }

        public float lineSpacing
        {
            get => m_LineSpacing;
            set => m_LineSpacing = value;
        }

        public HorizontalWrapMode horizontalOverflow
        {
            get => m_HorizontalOverflow;
            set => m_HorizontalOverflow = value;
        }

        public VerticalWrapMode verticalOverflow
        {
            get => m_VerticalOverflow;
            set => m_VerticalOverflow = value;
        }

        public TextGenerator cachedTextGenerator => m_Generator ?? (m_Generator = new TextGenerator(this));

        /// <summary>See <see cref="TextGenerator"/>: the size is resizeTextMaxSize with best fit, else fontSize.</summary>
        internal int EstimateLineCount()
        {
            string shown = m_RichText ? Regex.Replace(m_Text, "<[^>]*>", "") : m_Text;
            string[] paragraphs = shown.Split('\n');
            if (m_HorizontalOverflow == HorizontalWrapMode.Overflow) return paragraphs.Length;
            int size = m_BestFit ? m_MaxSize : m_FontSize;
            float width = rectTransform != null ? rectTransform.rect.width : 0f;
            int perLine = Mathf.Max(1, Mathf.FloorToInt(width / (size * 0.5f)));
            int lines = 0;
            foreach (var paragraph in paragraphs)
            {
                int used = 0;
                lines++;
                foreach (var word in paragraph.Split(' '))
                {
                    int needed = used == 0 ? word.Length : used + 1 + word.Length;
                    if (needed <= perLine)
                    {
                        used = needed;
                        continue;
                    }
                    if (used > 0) lines++;
                    lines += (word.Length - 1) / perLine;
                    used = word.Length - (word.Length - 1) / perLine * perLine;
                }
            }
            return lines;
        }
    }

    /// <summary>Outline effect as data. (Unity's Shadow base class is not offered: the game has its own global Shadow.)</summary>
    public class Outline : UIBehaviour
    {
        [SerializeField] private Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);
        [SerializeField] private Vector2 m_EffectDistance = new Vector2(1f, -1f);
        [SerializeField] private bool m_UseGraphicAlpha = true;

        public Color effectColor
        {
            get => m_EffectColor;
            set => m_EffectColor = value;
        }

        public Vector2 effectDistance
        {
            get => m_EffectDistance;
            set => m_EffectDistance = value;
        }

        public bool useGraphicAlpha
        {
            get => m_UseGraphicAlpha;
            set => m_UseGraphicAlpha = value;
        }
    }

    /// <summary>
    /// Empty body: none of Unity's scale modes exist here, and Canvas.scaleFactor is never changed
    /// by this component.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
    }
}
