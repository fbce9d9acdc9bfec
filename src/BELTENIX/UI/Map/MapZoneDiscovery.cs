/*
 * Shows a zone's label only if the zone's first room has been discovered. The check runs once, in
 * Awake, so the text keeps that state until the object is created again.
 */
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Map
{
    [RequireComponent(typeof(Text))]
    public class MapZoneDiscovery : MonoBehaviour
    {
        public RoomNode FirstRoomOfZone;

        private Text text;

        void Awake()
        {
            text = GetComponent<Text>();
            
            UpdateRoom();
        }

        private void UpdateRoom ()
        {
            if (FirstRoomOfZone.IsDiscovered)
            {
                this.text.enabled = true;
            }
            else
            {
                this.text.enabled = false;
            }
        }
    }
}
