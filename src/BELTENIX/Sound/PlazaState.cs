using UnityEngine;

namespace BELTENIX.Sound
{
    public class PlazaState : MonoBehaviour
    {
        public int State;

        /// <summary>
        /// Each time the component is enabled, sets the Plaza_State RTPC on the game's object to
        /// State; it is skipped when there is no game instance.
        /// </summary>
        private void OnEnable()
        {
            if (BeltenixGame.Instance != null)
            {
                Audio.SetRTPC("Plaza_State", State, BeltenixGame.Instance.gameObject);
            }
        }
    }
}
