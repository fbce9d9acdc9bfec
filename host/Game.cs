using BELTENIX;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static partial class Scenes
    {
        public const string Game = "Game";

        /// <summary>
        /// The Game scene: the Gameplay root that lives across room loads, with the hero and the HUD as inactive
        /// children (Gameplay wakes them in order) and the main camera.
        /// </summary>
        static partial void RegisterGame()
        {
            SceneManager.RegisterScene(Game, () =>
            {
                var root = new GameObject("Gameplay");
                root.SetActive(false);
                var gameplay = root.AddComponent<Gameplay>();

                var camera = new GameObject("Main Camera", typeof(Camera), typeof(CameraController), typeof(CameraPostProcess));
                camera.tag = "MainCamera";
                camera.transform.SetParent(root.transform, false);
                camera.transform.localPosition = new Vector3(0f, 0f, -10f);
                gameplay.CameraController = camera.GetComponent<CameraController>();

                gameplay.Hero = HeroScene.Build(root.transform);
                gameplay.Hero.gameObject.SetActive(false);
                gameplay.Hud = HudScene.Build(root.transform, gameplay.Hero);
                gameplay.Hud.gameObject.SetActive(false);
                root.SetActive(true);
            });
        }
    }
}
