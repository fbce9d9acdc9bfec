/*
 * Builds and scrolls a credits roll. Callers stack text and image entries downward through
 * OffsetY. Each Add call instantiates a prefab under ScrollingRect and moves OffsetY down by the
 * top padding plus half the item's height. It centres the item at that point, then moves OffsetY
 * down by the other half plus the bottom padding. Update raises ScrollingRect every frame and
 * closes the overlay once the roll has scrolled its own height. The Key variants also attach a
 * LocalizeText holding the key.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class Credits : UIOverlay
    {
        /// <summary>
        /// Spacing in UI units used as top and bottom padding around entries.
        /// </summary>
        public const float PaddingSmall = 2f;
        public const float PaddingMedium = 10f;
        public const float PaddingLarge = 25f;
        public const float PaddingHuge = 50f;

        public RectTransform ScrollingRect;
        public float ScrollSpeed = 100f;

        public Text SectionTextPrefab;
        public Text SubsectionTextPrefab;
        public Text TitleTextPrefab;
        public Text BodyTextPrefab;
        public Text CopyrightTextPrefab;

        /// <summary>
        /// Running layout cursor: 0 at the top and negative below. It only decreases until
        /// ResetOffset sets it back to 0.
        /// </summary>
        public float OffsetY { get; private set; }

        private RectTransform scrollingRectRectTransform;

        protected override void Awake()
        {
            base.Awake();

            scrollingRectRectTransform = ScrollingRect.GetComponent<RectTransform>();
        }

        void Update()
        {
            // At the default ScrollSpeed of 100, the roll climbs about 100 units per second;
            // smoothDeltaTime evens out frame-time spikes.
            scrollingRectRectTransform.anchoredPosition += new Vector2(0f, ScrollSpeed * Time.smoothDeltaTime);

            // The roll ends once it has risen by its full rect height; for example, 3000 units
            // takes about 30 s at the default speed.
            if(scrollingRectRectTransform.anchoredPosition.y >= scrollingRectRectTransform.rect.height)
            {
                Close();

                //In case of very low fps.
                enabled = false;
            }
        }

        public Text AddSectionTextKey(string textKey)
        {
            Text text = AddSectionText(textKey);
            // The key doubles as the starting text, and LocalizeText gets the same key. The other
            // Key methods follow this pattern.
            text.gameObject.GetAddComponent<LocalizeText>().Key = textKey;
            return text;
        }

        public Text AddSectionText(string text)
        {
            return AddTextInternal(text, SectionTextPrefab, PaddingLarge, PaddingLarge);
        }

        public Text AddSubsectionTextKey(string textKey)
        {
            Text text = AddSubsectionText(textKey);
            text.gameObject.GetAddComponent<LocalizeText>().Key = textKey;
            return text;
        }

        public Text AddSubsectionText(string text)
        {
            return AddTextInternal(text, SubsectionTextPrefab, PaddingLarge, PaddingLarge);
        }

        public Text AddTitleTextKey(string textKey)
        {
            Text text = AddTitleText(textKey);
            text.gameObject.GetAddComponent<LocalizeText>().Key = textKey;
            return text;
        }

        public Text AddTitleText(string text)
        {
            // Titles get large padding above and small padding below, so they sit close to the
            // body text that follows.
            return AddTextInternal(text, TitleTextPrefab, PaddingLarge, PaddingSmall);
        }

        public Text AddBodyTextKey(string textKey)
        {
            Text text = AddBodyText(textKey);
            text.gameObject.GetAddComponent<LocalizeText>().Key = textKey;
            return text;
        }

        public Text AddBodyText(string text)
        {
            return AddTextInternal(text, BodyTextPrefab, PaddingSmall, PaddingSmall);
        }

        public Text AddCopyrightTextKey(string textKey)
        {
            Text text = AddCopyrightText(textKey);
            text.gameObject.GetAddComponent<LocalizeText>().Key = textKey;
            return text;
        }

        public Text AddCopyrightText(string text)
        {
            return AddTextInternal(text, CopyrightTextPrefab, PaddingSmall, PaddingSmall);
        }

        public void AddImage(string path)
        {
            AddPaddingY(PaddingLarge);

            // The prefab is loaded from Resources by path, parented without keeping its world
            // position, and laid out like text, with large padding above and below.
            var image = Object.Instantiate<Image>(Resources.Load<Image>(path));
            image.transform.SetParent(ScrollingRect, false);
            image.transform.localScale = Vector3.one;

            AddPaddingY(image.GetComponent<RectTransform>().rect.height / 2f);
            var imagePosition = image.rectTransform.anchoredPosition;
            imagePosition.y = OffsetY;
            image.rectTransform.anchoredPosition = imagePosition;
            AddPaddingY(image.GetComponent<RectTransform>().rect.height / 2f);

            AddPaddingY(PaddingLarge);
        }

        /// <summary>
        /// Call before building a new layout, so entries start again from the top.
        /// </summary>
        public void ResetOffset()
        {
            OffsetY = 0f;
        }

        public void AddPaddingY(float y)
        {
            OffsetY -= y;
        }

        /// <summary>
        /// Worked example: OffsetY 0, top padding 25, height 40 and bottom padding 2. OffsetY goes
        /// to −25, then to −45, where the item is placed. It then goes to −65, and ends at −67,
        /// where the next item starts.
        /// </summary>
        private Text AddTextInternal(string text, Text prefab, float paddingTop, float paddingBottom)
        {
            AddPaddingY(paddingTop);

            var newText = Object.Instantiate<Text>(prefab);
            newText.text = text;
            newText.transform.SetParent(ScrollingRect, false);
            newText.transform.localScale = Vector3.one;

            AddPaddingY(newText.GetComponent<RectTransform>().rect.height / 2f);
            var newTextPosition = newText.rectTransform.anchoredPosition;
            newTextPosition.y = OffsetY;
            newText.rectTransform.anchoredPosition = newTextPosition;
            AddPaddingY(newText.GetComponent<RectTransform>().rect.height / 2f);

            AddPaddingY(paddingBottom);

            return newText;
        }
    }
}
