// Stand-in for DOTween (Demigiant): the static entry points, the manager that plays tweens once a frame, delegates, Ease and its curves.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
    // TweenCallback lives here only: BomberProjectile imports both DG.Tweening and DG.Tweening.Core and names it
    // unqualified, so a second declaration in DG.Tweening would make it ambiguous; MoveBlackBars names it fully qualified.
    public delegate void TweenCallback();
    public delegate T DOGetter<T>();
    public delegate void DOSetter<T>(T pNewValue);
}

namespace DG.Tweening
{
    public enum Ease
    {
        Linear,
        InSine, OutSine, InOutSine,
        InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint,
        InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public enum RotateMode
    {
        /// <summary>Turns each axis the short way round (0 to 270 turns -90).</summary>
        Fast,
        /// <summary>Turns to the given angles as they are (0 to 270 turns +270).</summary>
        FastBeyond360
    }

    /// <summary>
    /// The static entry points. All live top-level tweens are kept here and advanced once a frame, from
    /// Engine.UpdateHooks, by the scaled Time.deltaTime.
    /// </summary>
    public static class DOTween
    {
        internal static readonly List<Tween> tweens = new List<Tween>();

#pragma warning disable CA2255 // the stand-ins install their frame hooks when the assembly loads
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
        {
            Engine.UpdateHooks.Add(Update);
            Engine.ResetHooks.Add(() =>
            {
                foreach (var t in tweens) t.killed = true;
                tweens.Clear();
            });
        }
#pragma warning restore CA2255

        private static void Update()
        {
            float dt = Time.deltaTime;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed) continue;
                // A tween made on a destroyed object dies silently, as with Unity's fake null.
                if (t.target is UnityEngine.Object o && o == null) { t.Kill(); continue; }
                if (!t.playing || t.complete) continue;
                try
                {
                    t.Goto(t.elapsed + dt);
                }
                catch (Exception e)
                {
                    // Like DOTween's safe mode: the failing tween is logged and killed, the others go on.
                    Debug.LogException(e);
                    t.Kill();
                    continue;
                }
                if (t.complete && t.autoKill) t.Kill();
            }
        }

        internal static T Add<T>(T tween, object target = null) where T : Tween
        {
            tween.target = target;
            tweens.Add(tween);
            return tween;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
            => Add(new ValueTweener<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped));

        public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
            => Add(new ValueTweener<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped));

        public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
            => Add(new ValueTweener<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped));

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
            => Add(new ValueTweener<Color>(getter, setter, endValue, duration, Color.LerpUnclamped));

        /// <summary>Shakes the value around its start with a fading strength; it ends back at the start.</summary>
        public static Tweener Shake(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f)
            => Add(new ShakeTweener(getter, setter, duration, strength, vibrato, randomness));

        /// <summary>Kills the top-level tweens whose id or target is <paramref name="targetOrId"/>, completing them first if asked.</summary>
        public static int Kill(object targetOrId, bool complete = false) => ForEach(targetOrId, t => t.Kill(complete));

        public static int Complete(object targetOrId) => ForEach(targetOrId, t => t.Complete());

        public static int Pause(object targetOrId) => ForEach(targetOrId, t => t.Pause());

        public static int Play(object targetOrId) => ForEach(targetOrId, t => t.Play());

        private static int ForEach(object targetOrId, Action<Tween> action)
        {
            int count = 0;
            foreach (var t in tweens.ToArray())
            {
                if (t.killed || !(Matches(t.id, targetOrId) || Matches(t.target, targetOrId))) continue;
                action(t);
                count++;
            }
            return count;
        }

        // By reference for Unity objects (two destroyed objects are "equal" to each other); by value for other ids.
        private static bool Matches(object a, object x)
            => a != null && (ReferenceEquals(a, x) || (!(a is UnityEngine.Object) && a.Equals(x)));
    }

    /// <summary>The easing curves, on a normalized time: 0 at the start, 1 at the end.</summary>
    internal static class EaseCurves
    {
        internal const float DefaultOvershoot = 1.70158f;

        internal static float Evaluate(Ease ease, float t, float amplitude, float period)
        {
            if (t <= 0f) return 0f;
            if (t >= 1f) return 1f;
            const float PI = Mathf.PI;
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - Mathf.Cos(t * PI / 2f);
                case Ease.OutSine: return Mathf.Sin(t * PI / 2f);
                case Ease.InOutSine: return -(Mathf.Cos(PI * t) - 1f) / 2f;
                case Ease.InQuad: return In(t, 2);
                case Ease.OutQuad: return Out(t, 2);
                case Ease.InOutQuad: return InOut(t, 2);
                case Ease.InCubic: return In(t, 3);
                case Ease.OutCubic: return Out(t, 3);
                case Ease.InOutCubic: return InOut(t, 3);
                case Ease.InQuart: return In(t, 4);
                case Ease.OutQuart: return Out(t, 4);
                case Ease.InOutQuart: return InOut(t, 4);
                case Ease.InQuint: return In(t, 5);
                case Ease.OutQuint: return Out(t, 5);
                case Ease.InOutQuint: return InOut(t, 5);
                case Ease.InExpo: return Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InOutExpo: return t < 0.5f ? Mathf.Pow(2f, 20f * t - 10f) / 2f : (2f - Mathf.Pow(2f, -20f * t + 10f)) / 2f;
                case Ease.InCirc: return 1f - Mathf.Sqrt(1f - t * t);
                case Ease.OutCirc: return Mathf.Sqrt(1f - (t - 1f) * (t - 1f));
                case Ease.InOutCirc:
                    return t < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * t * t)) / 2f : (Mathf.Sqrt(1f - (2f * t - 2f) * (2f * t - 2f)) + 1f) / 2f;
                case Ease.InBack: return t * t * ((amplitude + 1f) * t - amplitude);
                case Ease.OutBack: { float u = t - 1f; return 1f + (amplitude + 1f) * u * u * u + amplitude * u * u; }
                case Ease.InOutBack:
                {
                    float s = amplitude * 1.525f, u = 2f * t;
                    if (u < 1f) return u * u * ((s + 1f) * u - s) / 2f;
                    u -= 2f;
                    return (u * u * ((s + 1f) * u + s) + 2f) / 2f;
                }
                case Ease.InElastic: return 1f - Elastic(1f - t, amplitude, period == 0f ? 0.3f : period);
                case Ease.OutElastic: return Elastic(t, amplitude, period == 0f ? 0.3f : period);
                case Ease.InOutElastic:
                {
                    float p = period == 0f ? 0.45f : period;
                    return t < 0.5f ? (1f - Elastic(1f - 2f * t, amplitude, p)) / 2f : (1f + Elastic(2f * t - 1f, amplitude, p)) / 2f;
                }
                case Ease.InBounce: return 1f - OutBounce(1f - t);
                case Ease.OutBounce: return OutBounce(t);
                case Ease.InOutBounce: return t < 0.5f ? (1f - OutBounce(1f - 2f * t)) / 2f : (1f + OutBounce(2f * t - 1f)) / 2f;
                default: return t;
            }
        }

        private static float In(float t, int power) => Mathf.Pow(t, power);

        private static float Out(float t, int power) => 1f - Mathf.Pow(1f - t, power);

        private static float InOut(float t, int power)
            => t < 0.5f ? Mathf.Pow(2f, power - 1) * Mathf.Pow(t, power) : 1f - Mathf.Pow(2f - 2f * t, power) / 2f;

        // Out-elastic: overshoots 1 and settles with a decaying sine. The amplitude scales the swing (at least 1),
        // the period is the length of one swing as a fraction of the duration.
        private static float Elastic(float t, float amplitude, float period)
        {
            float a = amplitude, s;
            if (a < 1f) { a = 1f; s = period / 4f; }
            else s = period / (2f * Mathf.PI) * Mathf.Asin(1f / a);
            return a * Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - s) * (2f * Mathf.PI) / period) + 1f;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f, d = 2.75f;
            if (t < 1f / d) return n * t * t;
            if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
            if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
