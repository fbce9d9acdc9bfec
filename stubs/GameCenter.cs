// Stand-in for Unity's Social API (Game Center / Google Play sign-in): no sign-in service here, so every sign-in fails; calls are recorded.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public sealed class LocalUser
        {
            /// <summary>Stand-in: how many times the game asked to sign in.</summary>
            public int AuthenticateRequests { get; private set; }

            public bool authenticated => false;

            public void Authenticate(Action<bool> callback)
            {
                AuthenticateRequests++;
                Debug.Log("Social: sign-in refused");
                callback?.Invoke(false);
            }
        }

        public static LocalUser localUser { get; } = new LocalUser();

        /// <summary>Stand-in: how many times the achievements screen was asked for.</summary>
        public static int AchievementsUIShown { get; private set; }

        public static void ShowAchievementsUI() => AchievementsUIShown++;
    }
}
