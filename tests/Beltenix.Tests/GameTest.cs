using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BELTENIX;
using BELTENIX.Saves;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Beltenix.Tests
{
    /// <summary>
    /// Base of every test: a fresh world each time (the stand-in reset, the game's static state back to how the
    /// program starts, saves in a new empty folder), and the frame helpers.
    /// </summary>
    public abstract class GameTest
    {
        private static readonly List<(FieldInfo field, object value)> initialStatics = Snapshot();

        protected GameTest()
        {
            // Statics first: the stand-in's own reset (a fresh random sequence among them) must win over the snapshot.
            foreach (var (field, value) in initialStatics) field.SetValue(null, value);
            Engine.Reset();
            Debug.TakeLog();
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "beltenix-tests", Guid.NewGuid().ToString("N"));
            Resources.Clear();
        }

        /// <summary>The writable static fields of the game and the stand-ins, as they are before anything runs.</summary>
        private static List<(FieldInfo, object)> Snapshot()
        {
            var result = new List<(FieldInfo, object)>();
            foreach (var assembly in new[] { typeof(Gameplay).Assembly, typeof(Engine).Assembly })
            {
                foreach (var type in assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition) continue;
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                    foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!field.IsInitOnly && !field.IsLiteral)
                            result.Add((field, field.GetValue(null)));
                }
            }
            return result;
        }

        /// <summary>The program's start: the host's scenes registered and the splash scene loaded.</summary>
        protected static void StartFromSplash()
        {
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow(Host.Scenes.First);
        }

        /// <summary>
        /// Into the game as a chosen save slot does it (SaveFileButton.Select): Global up with the main menu, the slot's
        /// profile created and current, the UI stack cleared and Game loaded; returns once the hero stands in the first room.
        /// </summary>
        protected static Hero StartGame(int slot = 0)
        {
            Host.Scenes.RegisterAll();
            SceneManager.LoadSceneNow("Global");
            RunUntil(() => BeltenixGame.Instance != null && BeltenixGame.Instance.UIStack.Peek() == "MainMenu", 10f, "main menu");
            SaveSystem.Instance.Create(slot, false);
            SaveSystem.Instance.Save();
            SaveSystem.Instance.CurrentSaveProfileIndex = slot;
            BeltenixGame.Instance.UIStack.Clear();
            SceneManager.LoadSceneAsync(Host.Scenes.Game, LoadSceneMode.Additive);
            RunUntil(() => Gameplay.Instance != null && Gameplay.Instance.Hero.TransitionState == Hero.TransitionType.Entering, 20f, "hero entering the first room");
            RunUntil(() => Gameplay.Instance.Hero.TransitionState == Hero.TransitionType.None, 5f, "hero in the first room");
            return Gameplay.Instance.Hero;
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Engine.Step(1f / 60f);
        }

        protected static void Seconds(float seconds) => Engine.Run(seconds);

        /// <summary>Runs frames until the condition holds; fails the test if it does not within the time.</summary>
        protected static void RunUntil(Func<bool> condition, float maxSeconds = 10f, string what = "condition")
        {
            Assert.True(Engine.RunUntil(condition, maxSeconds), what + " not reached within " + maxSeconds + " s");
        }

        /// <summary>The stick held left for 20 frames moves the hero more than half a unit left.</summary>
        protected static void AssertHeroWalksLeft(Hero hero, string what)
        {
            float x = hero.transform.position.x;
            Input.SetAxis("Horizontal", -1f);
            Frames(20);
            Input.SetAxis("Horizontal", 0f);
            Assert.True(hero.transform.position.x < x - 0.5f, what);
        }

        /// <summary>Errors and exceptions logged so far (and forgets them).</summary>
        protected static List<string> LoggedErrors()
            => Debug.TakeLog().Where(e => e.type == LogType.Error || e.type == LogType.Exception).Select(e => e.message).ToList();
    }
}
