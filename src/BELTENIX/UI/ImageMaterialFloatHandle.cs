/*
 * Writes Value into the float property named Key on the Image's material every frame, in edit mode
 * too, so inspector edits show at once.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    [RequireComponent(typeof(Image))]
    [ExecuteInEditMode]
    public class ImageMaterialFloatHandle : MonoBehaviour
    {
        public string Key;
        public float Value;

        private Image image;

        private void Awake()
        {
            image = GetComponent<Image>();
        }

        private void Update()
        {
            image.material.SetFloat(Key, Value);
        }
    }
}
