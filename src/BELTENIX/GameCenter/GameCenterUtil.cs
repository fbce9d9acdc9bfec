using UnityEngine;

namespace BELTENIX.GameCenter
{
    public static class GameCenterUtil
    {
        /// <summary>
        /// Shows the platform's achievements screen, signing the player in first if needed; a
        /// failed sign-in shows nothing.
        /// </summary>
        public static void TryShowAchievementsUI()
        {
            if (Social.localUser.authenticated)
            {
                Social.ShowAchievementsUI();
            }
            else
            {
                Social.localUser.Authenticate(success =>
                {
                    if (success)
                        Social.ShowAchievementsUI();
                });
            }
        }
    }
}
