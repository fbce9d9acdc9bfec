/*
 * Holds the text keys, icon, and display flags used to show an item in the UI; an Item must be on
 * the same object.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    [RequireComponent(typeof(Item))]
    public class UIInfo : MonoBehaviour
    {
        public string NameKey = "NameKey";

        public string TypeKey = "TypeKey";

        public Sprite Icon;

        public bool ShowQuantity;

        public string DescriptionKey = "DescriptionKey";

        public bool IsQuestItem;

        public string SoundKey = string.Empty;
    }
}
