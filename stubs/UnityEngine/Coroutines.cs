// Stand-in for Unity's yield instructions and Coroutine, Time and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class YieldInstruction
    {
        /// <summary>Stand-in: a coroutine that yields this waits while it is true.</summary>
        internal virtual bool KeepWaiting => false;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool finished;
        internal object waitFor;
        internal int yieldFrame;
        internal float resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            root = routine;
            stack.Push(routine);
        }

        internal override bool KeepWaiting => !finished;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float until;

        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }

        public override bool keepWaiting => predicate();
    }

    public static class Time
    {
        private static float scaledTime;
        private static float unscaledTimeValue;
        private static float deltaTimeValue;
        private static float unscaledDeltaTimeValue;
        private static float fixedTimeValue;
        internal static bool inFixedTimeStep;
        internal static float levelLoadTime;

        public static float timeScale { get; set; } = 1f;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static int frameCount { get; private set; }
        /// <summary>
        /// Stored but never read by BeginFrame, so unlike in Unity it does not fix the time each
        /// frame advances.
        /// </summary>
        public static int captureFramerate { get; set; }

        public static float deltaTime => inFixedTimeStep ? fixedDeltaTime : deltaTimeValue;
        public static float unscaledDeltaTime => inFixedTimeStep ? fixedDeltaTime : unscaledDeltaTimeValue;
        /// <summary>
        /// Returns plain deltaTime with no smoothing, whereas Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime => deltaTime;
        public static float fixedUnscaledDeltaTime => fixedDeltaTime;
        public static float time => scaledTime;
        public static float unscaledTime => unscaledTimeValue;
        /// <summary>
        /// Advances only through Engine.Step, so it is stepped time, not the wall-clock time Unity
        /// reports, and WaitForSecondsRealtime waits on stepped frames.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTimeValue;
        public static float timeSinceLevelLoad => scaledTime - levelLoadTime;
        /// <summary>
        /// Nothing advances fixedTimeValue, so this stays at zero here, while Unity moves it
        /// forward each fixed step.
        /// </summary>
        public static float fixedTime => fixedTimeValue;

        internal static void BeginFrame(float dt)
        {
            frameCount++;
            unscaledDeltaTimeValue = dt;
            deltaTimeValue = Math.Min(dt, maximumDeltaTime) * timeScale;
            scaledTime += deltaTimeValue;
            unscaledTimeValue += dt;
        }

        internal static void ResetClock()
        {
            scaledTime = unscaledTimeValue = deltaTimeValue = unscaledDeltaTimeValue = fixedTimeValue = levelLoadTime = 0f;
            frameCount = 0;
            timeScale = 1f;
            fixedDeltaTime = 0.02f;
            inFixedTimeStep = false;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        private static readonly object gate = new object();
        private static readonly List<(LogType type, string message)> entries = new List<(LogType, string)>();

        /// <summary>Stand-in: raised for every message, as Unity's Application.logMessageReceived is.</summary>
        public static event Action<LogType, string> MessageLogged;

        /// <summary>
        /// Always true here, while Unity gives false in non-development player builds.
        /// </summary>
        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);
        /// <summary>
        /// The context overloads here ignore the object, which Unity uses to link the message to
        /// it.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, string.Format(format, args));
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message); }
        /// <summary>
        /// The Draw and Break methods do nothing here; Unity draws lines in the Scene view and
        /// pauses the Editor.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            lock (gate) entries.Add((type, text));
            MessageLogged?.Invoke(type, text);
        }

        /// <summary>Stand-in: returns what was logged since the last call and forgets it.</summary>
        public static List<(LogType type, string message)> TakeLog()
        {
            lock (gate)
            {
                var copy = new List<(LogType, string)>(entries);
                entries.Clear();
                return copy;
            }
        }
    }
}
