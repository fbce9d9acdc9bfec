/*
 * Draws one room on the map and keeps it current with the hero's inventory. Awake finds the
 * enclosing ScrollRect and builds a paused, endless colour pulse for the background. It then
 * subscribes to inventory changes and refreshes once. On that first refresh, if this is the hero's
 * current room, the scroll view is centred on it. Each refresh sets the room's markers and colour,
 * and the pulse plays only while the room is the target. Every frame, a target room that has
 * scrolled out of view shows a MapArrow on the view's edge. The arrow is created on first need and
 * reused after that.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

namespace BELTENIX.UI.Map
{
    [RequireComponent(typeof(RectTransform))]
    public class MapRoom : MonoBehaviour
    {
        /// <summary>
        /// One pulse cycle lasts twice this value, tinting for 0.5 seconds and returning for 0.5
        /// seconds.
        /// </summary>
        private static float FLASH_DURATION = 0.5f;
        
        public RoomNode Room;
        public GameObject Background;
        public GameObject HeroMarker;
        public GameObject QuestMarker;
        public GameObject SecretMarker;

        #region Private Fields

        private MapArrow arrow;
        private Sequence hueRotationSequence;
        private Sequence arrowHueRotationSequence;
        private RectTransform scrollRectTransform;

        #endregion

        #region Public Properties

        public RectTransform ScrollRectTransform { get; set; }

        #endregion

        #region MonoBehaviour Lifecycle

        void Awake ()
        {
            // Grab the parent transform (scroll rect transform)
            scrollRectTransform = GetComponentInParent<ScrollRect>().GetComponent<RectTransform>();
            
            // Create the hue rotation tween for the background
            Image image = Background.GetComponent<Image>();
            hueRotationSequence = CreateHueRotationTween(image);
            // The pulse starts paused, and UpdateRoom plays it only while the room is the target.
            hueRotationSequence.Pause();
            
            // Listen for changes to the player's inventory
            Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;

            // Update the room visuals
            UpdateRoom(true);
        }

        private Sequence CreateHueRotationTween(Image image)
        {
            Sequence sequence = DOTween.Sequence();
            
            // Both tweens read and write the image colour through getters and setters.
            // SetLoops(-1) repeats the tint-then-white cycle without end.
            sequence.Insert(0f, DOTween.To(() => image.color, (Color v) => image.color = v, new Color(1f, 108f / 255f, 227f / 255f), FLASH_DURATION));
            sequence.Insert(FLASH_DURATION, DOTween.To(() => image.color, (Color v) => image.color = v, Color.white, FLASH_DURATION));

            sequence.SetLoops(-1);

            return sequence;
        }

        void OnDestroy ()
        {
            Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
            // Both pulses loop without end, so they go with the room.
            hueRotationSequence.Kill();
            arrowHueRotationSequence.Kill();
        }

        private void OnInventoryChanged(Items.Inventory inventory, Items.ItemData item, int newAmount,
            Items.InventoryChangedType type)
        {
            // The event arguments are ignored, and any change triggers a full refresh.
            UpdateRoom();
        }

        private bool IsOutOfBounds()
        {
            // Get position in world space
            Vector3 worldPos = transform.TransformPoint(Vector3.zero);
            Vector3 localPos = scrollRectTransform.InverseTransformPoint(worldPos);

            // Rect.Contains takes the x and y of the local point, so depth is ignored.
            return !scrollRectTransform.rect.Contains(localPos);
        }

        void Update ()
        {
            UpdateArrow();
        }

        private void UpdateArrow()
        {
            if (Room != null)
            {
                // The arrow is wanted only for the target room, and only while its origin lies
                // outside the visible rectangle.
                if (Room.IsTarget && IsOutOfBounds())
                {
                    if (arrow == null)
                    {
                        // The arrow is parented to the scroll view rather than to the scrolled
                        // content, so it stays on the visible edge while the map moves.
                        arrow = Instantiate(Resources.Load<MapArrow>("Prefabs/UI/Map/Arrow"), Vector3.zero,
                            Quaternion.identity);
                        arrow.name = "Arrow_" + name;
                        arrow.transform.SetParent(scrollRectTransform.transform);
                        arrow.transform.localScale = Vector3.one;
                        arrow.MapRoom = this;
                        arrow.ScrollRectTransform = scrollRectTransform;
                        arrow.Initialize();

                        arrowHueRotationSequence = CreateHueRotationTween(arrow.GetComponentInChildren<Image>());
                    }

                    // Position and angle are set before the arrow is activated so it never shows a
                    // stale pose for a frame. After that, its own Update keeps it current.
                    if (!arrow.gameObject.activeInHierarchy)
                    {
                        arrow.UpdatePositionAngle();
                        arrow.gameObject.SetActive(true);
                    }
                }
                else if (arrow != null)
                {
                    // Hiding rather than destroying keeps the arrow and its pulse for the next
                    // time the room leaves view.
                    arrow.gameObject.SetActive(false);
                }
            }
        }

        #endregion

        #region Private Methods

        private void UpdateRoom (bool initial = false)
        {

            if (Room != null)
            {
                // This is a reference comparison against the navigator's current room.
                bool isCurrentRoom = Gameplay.Instance.Navigator.CurrentRoom == Room;

                Background.transform.Find("Doodads").gameObject.SetActive(Room.IsDiscovered);
                
                HeroMarker.gameObject.SetActive(isCurrentRoom);
                QuestMarker.gameObject.SetActive(HasAvailableQuest());
                // Secret markers appear only in discovered rooms.
                SecretMarker.gameObject.SetActive(Room.IsDiscovered && HasSecret());

                // Only do the following if we're initializing that room.
                if (isCurrentRoom && initial)
                {
                    // Center scroll view on hero's current room
                    ScrollRect scrollRect = GetComponentInParent<ScrollRect>();
                    if (scrollRect != null)
                    {
                        // Grab the transfrom
                        RectTransform rectTransform = GetComponent<RectTransform>();

                        // Grab the position of the rec transform
                        Vector2 pos = rectTransform.localPosition;
                        
                        // Subtract the size between the scroll rect content and its window
                        Vector2 size = scrollRect.content.rect.size - scrollRect.GetComponent<RectTransform>().rect.size;

                        // Div them up, add the pivot
                        Vector2 normalizedPosition = pos.Div(size) + rectTransform.pivot;

                        // Clamp it between 0 and 1
                        scrollRect.normalizedPosition = new Vector2(Mathf.Clamp01(normalizedPosition.x), Mathf.Clamp01(normalizedPosition.y));
                    }
                }

                // Update color of the room
                Image image = Background.GetComponent<Image>();
                if (image != null)
                {
                    // The target room shows white while pulsing. Other rooms pause the pulse and
                    // then overwrite its colour with the zone tint, or with gray while
                    // undiscovered.
                    if (Room.IsTarget)
                    {
                        image.color = Color.white;
                        hueRotationSequence.Play();
                    }
                    else
                    {
                        hueRotationSequence.Pause();
                        image.color = Room.IsDiscovered ? Room.Zone.TintColor : Color.gray;
                    }
                }
            }
            else
            {
                Debug.LogError("MapRoom has null RoomNode.");
            }
        }

        /// <summary>
        /// Returns false whenever any quest is active. Otherwise it returns true if any quest
        /// starts with an NPC in this room and is available to the hero.
        /// </summary>
        private bool HasAvailableQuest()
        {
            if (Quests.QuestController.ActiveQuest != null)
            {
                return false;
            }
            
            foreach (Items.QuestItemData quest in Quests.QuestController.Quests)
            {
                if (quest.StartNpc != null && quest.StartNpc.Room == Room && quest.IsAvailable(Gameplay.Instance.Hero))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true when any of the room's secret item keys still has a count of zero or less
        /// in the merged inventory, meaning at least one secret is not yet collected.
        /// </summary>
        private bool HasSecret()
        {
            foreach (var entry in Room.Secrets.Items)
            {
                if (Gameplay.Instance.MergedInventory[entry.Key] <= 0)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }
}
