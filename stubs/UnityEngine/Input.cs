// Stand-in for Unity's Input: keys, buttons, axes and the mouse come from state that the host (typed commands) or a test sets.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// A press or release is stored as a held flag plus the frame it takes effect, which is the
    /// next frame. The Down and Up queries are therefore true for exactly that one frame.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5,
        JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
    }

    public static class Input
    {
        private sealed class Control
        {
            public bool held;
            public int downFrame = -1;
            public int upFrame = -1;
        }

        private static readonly Dictionary<KeyCode, Control> keys = new Dictionary<KeyCode, Control>();
        private static readonly Dictionary<string, Control> buttons = new Dictionary<string, Control>();
        private static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        private static int lastAnyDownFrame = -1;

        public static Vector3 mousePosition { get; set; }
        public static bool multiTouchEnabled { get; set; } = true;
        public static Vector3 acceleration { get; set; }

        #region Stand-in set-up (not Unity API)

        private static Control Get<TKey>(Dictionary<TKey, Control> table, TKey key)
        {
            if (!table.TryGetValue(key, out var c)) table[key] = c = new Control();
            return c;
        }

        /// <summary>Presses or releases a key from the next frame on.</summary>
        public static void SetKey(KeyCode key, bool down) => Set(Get(keys, key), down);

        /// <summary>Presses or releases a virtual button ("A", "Space", "LeftTrigger", ...) from the next frame on.</summary>
        public static void SetButton(string name, bool down) => Set(Get(buttons, name), down);

        /// <summary>Sets a virtual axis ("Horizontal", "Vertical", ...) in [-1, 1].</summary>
        public static void SetAxis(string name, float value) => axes[name] = Mathf.Clamp(value, -1f, 1f);

        private static void Set(Control c, bool down)
        {
            if (c.held == down) return;
            c.held = down;
            if (down) { c.downFrame = Time.frameCount + 1; lastAnyDownFrame = c.downFrame; }
            else c.upFrame = Time.frameCount + 1;
        }

        internal static void EndFrame() { }

        internal static void ResetState()
        {
            keys.Clear();
            buttons.Clear();
            axes.Clear();
            lastAnyDownFrame = -1;
            mousePosition = Vector3.zero;
        }

        #endregion

        private static bool Held<TKey>(Dictionary<TKey, Control> table, TKey key) => table.TryGetValue(key, out var c) && c.held;
        private static bool Down<TKey>(Dictionary<TKey, Control> table, TKey key) => table.TryGetValue(key, out var c) && c.downFrame == Time.frameCount;
        private static bool Up<TKey>(Dictionary<TKey, Control> table, TKey key) => table.TryGetValue(key, out var c) && c.upFrame == Time.frameCount;

        public static bool GetKey(KeyCode key) => Held(keys, key);
        public static bool GetKeyDown(KeyCode key) => Down(keys, key);
        public static bool GetKeyUp(KeyCode key) => Up(keys, key);
        /// <summary>
        /// Names are parsed as KeyCode enum names ignoring case, and unknown names give false,
        /// whereas Unity uses its own key names such as "left shift" and throws on unknown ones.
        /// </summary>
        public static bool GetKey(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKey(k);
        public static bool GetKeyDown(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyDown(k);
        public static bool GetKeyUp(string name) => Enum.TryParse(name, true, out KeyCode k) && GetKeyUp(k);

        /// <summary>
        /// A button that was never set gives false here, whereas Unity throws for a name that is
        /// not set up in its input settings.
        /// </summary>
        public static bool GetButton(string buttonName) => Held(buttons, buttonName);
        public static bool GetButtonDown(string buttonName) => Down(buttons, buttonName);
        public static bool GetButtonUp(string buttonName) => Up(buttons, buttonName);

        /// <summary>
        /// No smoothing is applied, so this equals GetAxisRaw, whereas Unity eases the value using
        /// the axis sensitivity and gravity settings.
        /// </summary>
        public static float GetAxis(string axisName) => GetAxisRaw(axisName);
        public static float GetAxisRaw(string axisName) => axes.TryGetValue(axisName, out var v) ? v : 0f;

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

        public static bool anyKey => keys.Values.Any(c => c.held) || buttons.Values.Any(c => c.held);
        public static bool anyKeyDown => lastAnyDownFrame == Time.frameCount;

        public static int touchCount => 0;
        public static Touch[] touches => new Touch[0];
        public static Touch GetTouch(int index) => throw new ArgumentException("Index out of bounds.");

        public static void ResetInputAxes()
        {
            axes.Clear();
            foreach (var c in keys.Values.Concat(buttons.Values)) c.held = false;
        }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4,
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }
}
