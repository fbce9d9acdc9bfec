/*
 * Shows health as an image fill; Unity clamps the value to 0..1, and SetAllDirty forces a redraw.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    public class HealthContainer : MonoBehaviour
    {
        public Image Fill;

        public void UpdateState(float percentage)
        {
            this.Fill.fillAmount = percentage;
            this.Fill.SetAllDirty();
        }
    }
}
