using System;
using System.Collections.Generic;
using UnityEngine;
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

        /// <summary>
        /// Rooms (zone "Downtown": "Yard", "Plaza", the start room, and "Alley"; zone "Harbor": "Docks" and the driving room
        /// "Highway") are built by the world's builder, which then hands each room's root to these, so the other areas
        /// can place their objects in a room by its name.
        /// </summary>
        public static readonly List<Action<string, Transform>> RoomContent = new List<Action<string, Transform>>();

        public static void RegisterAll()
        {
            RoomContent.Clear();
            SceneManager.SetBuildScenes("Splash", "Global");
            RegisterAssets();
            RegisterFlow();
            RegisterGame();
            RegisterWorld();
            HeroAssets.Register();
            HudOverlays.Register();
            Enemies.Register();
            Items.Register();
            Projectiles.Register();
            Comics.Register();
            EnemyAI.Register();
        }

        static partial void RegisterAssets();
        static partial void RegisterFlow();
        static partial void RegisterGame();
        static partial void RegisterWorld();
    }
}
