/*
 * Shows DisabledX while the Toggle is off; Start syncs it once, and UpdateImage takes later
 * values.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    [RequireComponent(typeof(Toggle))]
    public class FlipToggle : MonoBehaviour
    {
        public Image DisabledX;

        public void Start()
        {
            this.UpdateImage(this.GetComponent<Toggle>().isOn);
        }

        public void UpdateImage(bool value)
        {
            DisabledX.gameObject.SetActive(value == false);
        }
    }
}
