/*
 * Keeps this object active only when the gameplay mode matches ActiveMode, checked each time a
 * door exit starts.
 */
using UnityEngine;

namespace BELTENIX
{
    public class GameModeSwitch : MonoBehaviour
    {
        public GameMode ActiveMode;

        private void Start()
        {
            BELTENIX.Gameplay.Instance.Navigator.DoorExitStarted += this.Navigator_DoorExitStarted;
        }

        private void OnDestroy()
        {
            BELTENIX.Gameplay.Instance.Navigator.DoorExitStarted -= this.Navigator_DoorExitStarted;
        }

        private void Navigator_DoorExitStarted(DoorNode obj)
        {
            // Nothing is checked at Start, so the first door exit sets the initial visibility.
            this.gameObject.SetActive(BELTENIX.Gameplay.Instance.GameMode == this.ActiveMode);
        }
    }
}
