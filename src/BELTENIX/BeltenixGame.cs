using System;
using System.Collections.Generic;
using UnityEngine;
using BELTENIX.Saves;
using BELTENIX.UI;

namespace BELTENIX
{
    /// <summary>
    /// The game-wide root in Global, kept across scene loads. A null Instance means a scene was
    /// opened directly (see Bootstrapper).
    /// </summary>
    public class BeltenixGame : MonoBehaviour
    {
        public static BeltenixGame Instance { get; private set; }

        public UIStack UIStack { get; private set; }
        public Transitions Transitions { get; private set; }

        // The device back key runs the top action; a null action means back is ignored.
        private readonly List<Action> deviceBackButtonStack = new List<Action>();

        void Awake()
        {
            Instance = this;
            UIStack = new UIStack();
            Transitions = GetComponentInChildren<Transitions>(true);
            DontDestroyOnLoad(gameObject);

            Audio.Initialize();
            PngLoader.ActiveVariant = Screen.height > 720 ? PngLoader.HDVariant : PngLoader.SDVariant;
        }

        void Start()
        {
            if (!Bootstrapper.Bootstrap())
            {
                Transitions.FadeFromColor(1f, Color.black);
                UIStack.Push("MainMenu");
            }
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape) && deviceBackButtonStack.Count > 0)
            {
                var action = deviceBackButtonStack[deviceBackButtonStack.Count - 1];
                if (action != null)
                    action();
            }
        }

        public void PushDeviceBackButton(Action action)
        {
            deviceBackButtonStack.Add(action);
        }

        public void PopDeviceBackButton()
        {
            if (deviceBackButtonStack.Count > 0)
                deviceBackButtonStack.RemoveAt(deviceBackButtonStack.Count - 1);
        }

        public void ClearDeviceBackButtonStack()
        {
            deviceBackButtonStack.Clear();
        }

        /// <summary>
        /// Vibrates only when the player has vibration on.
        /// </summary>
        public static void Vibrate()
        {
            if (SaveSystem.Instance.GameSettings.Vibrate)
                Handheld.Vibrate();
        }
    }
}
