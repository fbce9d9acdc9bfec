/*
 * Holds the picture and the description and sound keys for a new item.
 */
using UnityEngine;

namespace BELTENIX.Items
{
    public class NewItemInfo : MonoBehaviour
    {
        public Sprite Picture;

        public string DescriptionKey;

        public string SoundKey;
    }
}
