using BELTENIX.Driving;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI.Hud
{
    /// <summary>
    /// Shows the hero car's heat (0 to 1) as a fill. The car has no heat event, so the bar polls
    /// it while hooked up, and flashes while the car is overheated.
    /// </summary>
    public class HeatBar : MonoBehaviour
    {
        public Image Fill;
        public Color NormalColor = Color.white;
        public Color OverheatedColor = Color.red;

        private HeroCar car;
        private float flashTimer;

        public void Hookup(HeroCar car)
        {
            this.car = car;
        }

        public void Unhook()
        {
            car = null;
            Fill.fillAmount = 0;
            Fill.color = NormalColor;
        }

        void Update()
        {
            if (car == null)
            {
                return;
            }

            Fill.fillAmount = car.Overheat;

            // Alternates colours every SUPER_FLASH_INTERVAL while overheated.
            flashTimer = car.IsOverheated ? (flashTimer + Time.deltaTime) % (2 * Hud.SUPER_FLASH_INTERVAL) : 0;
            Fill.color = flashTimer > Hud.SUPER_FLASH_INTERVAL ? OverheatedColor : NormalColor;
        }
    }
}
