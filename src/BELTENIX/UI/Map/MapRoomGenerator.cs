/*
 * Holds the MapRoom prefab reference and gives cached access to this object's RectTransform. The
 * component is looked up on the first read of rectTransform and reused after that.
 */
using UnityEngine;

namespace BELTENIX.UI.Map
{
    [RequireComponent(typeof(RectTransform))]
    public class MapRoomGenerator : MonoBehaviour
    {
        private RectTransform _rectTransform;
        
        public MapRoom Prefab;

        public RectTransform rectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }
    }
}
