using UnityEngine.SceneManagement;

namespace Host
{
    /// <summary>
    /// The scenes the game loads by name. Engine scenes are not written: each builder creates only the few objects and
    /// components the game's code looks up in that scene, with the fields a scene would have set.
    /// </summary>
    public static partial class Scenes
    {
        public const string First = "Splash";

        public static void RegisterAll()
        {
            SceneManager.SetBuildScenes("Splash", "Global");
            RegisterAssets();
            RegisterFlow();
            RegisterGame();
            RegisterWorld();
        }

        static partial void RegisterAssets();
        static partial void RegisterFlow();
        static partial void RegisterGame();
        static partial void RegisterWorld();
    }
}
