// Stand-in for DOTween (Demigiant): Tween, Tweener and Sequence, and the setting and control extension methods.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// What tweeners and sequences share: play state, loops, id, target and the completion callback. A new tween plays
    /// from the next manager update; one put into a sequence is played by that sequence only.
    /// </summary>
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal Ease ease = Ease.OutQuad;
        internal float amplitude = EaseCurves.DefaultOvershoot;
        internal float period;
        internal int loops = 1;
        internal bool autoKill = true;
        internal bool playing = true;
        internal bool complete;
        internal bool killed;
        internal bool nested;
        internal float duration;
        internal float elapsed;
        internal int loopIndex;
        internal TweenCallback onComplete;

        internal Tween() { }

        internal float FullDuration => loops < 0 ? duration : duration * loops;

        /// <summary>Moves to <paramref name="position"/> (loops included), firing OnComplete on reaching the end.</summary>
        internal void Goto(float position)
        {
            bool end = loops >= 0 && position >= duration * loops;
            if (end) position = duration * loops;
            int loop = end ? Math.Max(loops - 1, 0) : duration > 0f ? (int)(position / duration) : 0;
            while (loopIndex < loop)
            {
                GotoLocal(duration);
                if (killed) return;
                loopIndex++;
                ResetLoop();
            }
            GotoLocal(end ? duration : position - loop * duration);
            elapsed = position;
            if (end && !complete && !killed)
            {
                complete = true;
                onComplete?.Invoke();
            }
        }

        /// <summary>Applies the state at <paramref name="position"/> within the current loop.</summary>
        internal abstract void GotoLocal(float position);

        /// <summary>Prepares a new pass from the start (a loop or a restart).</summary>
        internal virtual void ResetLoop() { }

        /// <summary>A yield instruction that waits until the tween completes or is killed.</summary>
        public YieldInstruction WaitForCompletion() => new TweenWait(this);

        private sealed class TweenWait : YieldInstruction
        {
            private readonly Tween tween;
            public TweenWait(Tween tween) { this.tween = tween; }
            internal override bool KeepWaiting => !tween.killed && !tween.complete;
        }
    }

    /// <summary>A tween of one value: takes the start value when first played, then eases it to the end value.</summary>
    public abstract class Tweener : Tween
    {
        private bool started;

        internal abstract void Start();

        internal abstract void Apply(float t);

        internal override void GotoLocal(float position)
        {
            if (target is UnityEngine.Object o && o == null) return;
            if (!started)
            {
                started = true;
                Start();
            }
            Apply(EaseCurves.Evaluate(ease, duration > 0f ? position / duration : 1f, amplitude, period));
        }
    }

    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly DOGetter<T> getter;
        private readonly DOSetter<T> setter;
        private readonly Func<T, T, float, T> lerp;
        private readonly T endValue;
        private T startValue;

        internal ValueTweener(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
        }

        internal override void Start() { startValue = getter(); }

        internal override void Apply(float t) { setter(t == 1f ? endValue : lerp(startValue, endValue, t)); }
    }

    /// <summary>Moves the value through random offsets that alternate in direction and fade out, ending at the start.</summary>
    internal sealed class ShakeTweener : Tweener
    {
        private readonly DOGetter<Vector3> getter;
        private readonly DOSetter<Vector3> setter;
        private readonly Vector3 strength;
        private readonly int vibrato;
        private readonly float randomness;
        private Vector3 startValue;
        private Vector3[] points;

        internal ShakeTweener(DOGetter<Vector3> getter, DOSetter<Vector3> setter, float duration, Vector3 strength, int vibrato, float randomness)
        {
            this.getter = getter;
            this.setter = setter;
            this.duration = duration;
            this.strength = strength;
            this.vibrato = vibrato;
            this.randomness = randomness;
            ease = Ease.Linear;
        }

        internal override void Start()
        {
            startValue = getter();
            // vibrato is the number of swings per second; the first and last points are the start itself.
            int count = Mathf.Max(2, (int)(vibrato * duration));
            points = new Vector3[count + 1];
            float angle = UnityEngine.Random.Range(0f, 360f);
            for (int i = 1; i < count; i++)
            {
                float decay = 1f - (float)i / count;
                angle += 180f + UnityEngine.Random.Range(-randomness, randomness);
                float rad = angle * Mathf.Deg2Rad;
                points[i] = new Vector3(Mathf.Cos(rad) * strength.x, Mathf.Sin(rad) * strength.y, UnityEngine.Random.Range(-1f, 1f) * strength.z) * decay;
            }
        }

        internal override void Apply(float t)
        {
            if (t >= 1f) { setter(startValue); return; }
            float f = Mathf.Clamp01(t) * (points.Length - 1);
            int i = (int)f;
            setter(startValue + Vector3.LerpUnclamped(points[i], points[i + 1], f - i));
        }
    }

    /// <summary>
    /// A timeline of tweens and callbacks. Nested tweens take their start values when the sequence first reaches
    /// them; callbacks fire when the sequence passes their time (those at 0 on the first update of each pass).
    /// </summary>
    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float at;
            public Tween tween;
            public TweenCallback callback;
        }

        private readonly List<Item> items = new List<Item>();
        private float lastPosition = -1f;

        internal Sequence() { ease = Ease.Linear; }

        public Sequence Append(Tween t) => Insert(duration, t);

        public Sequence Insert(float atPosition, Tween t)
        {
            t.nested = true;
            if (t.loops < 0) t.loops = 1;
            DOTween.tweens.Remove(t);
            items.Add(new Item { at = atPosition, tween = t });
            duration = Mathf.Max(duration, atPosition + t.FullDuration);
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        public Sequence AppendCallback(TweenCallback callback) => InsertCallback(duration, callback);

        public Sequence PrependCallback(TweenCallback callback)
        {
            items.Insert(0, new Item { at = 0f, callback = callback });
            return this;
        }

        public Sequence InsertCallback(float atPosition, TweenCallback callback)
        {
            items.Add(new Item { at = atPosition, callback = callback });
            duration = Mathf.Max(duration, atPosition);
            return this;
        }

        internal override void GotoLocal(float position)
        {
            foreach (var item in items)
            {
                if (killed) return;
                if (item.callback != null)
                {
                    if (item.at > lastPosition && item.at <= position) item.callback();
                }
                else if (!item.tween.killed && !item.tween.complete && position >= item.at)
                {
                    item.tween.Goto(Mathf.Min(position - item.at, item.tween.FullDuration));
                }
            }
            lastPosition = position;
        }

        internal override void ResetLoop()
        {
            lastPosition = -1f;
            foreach (var item in items)
            {
                if (item.tween == null) continue;
                item.tween.elapsed = 0f;
                item.tween.loopIndex = 0;
                item.tween.complete = false;
                item.tween.ResetLoop();
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetId<T>(this T t, object id) where T : Tween
        {
            t.id = id;
            return t;
        }

        /// <summary>Sets the ease of a tweener (sequences play their timeline linearly).</summary>
        public static T SetEase<T>(this T t, Ease ease) where T : Tween => t.SetEase(ease, EaseCurves.DefaultOvershoot, 0f);

        /// <summary>The overshoot of Back eases, or the amplitude of Elastic ones.</summary>
        public static T SetEase<T>(this T t, Ease ease, float overshoot) where T : Tween => t.SetEase(ease, overshoot, 0f);

        /// <summary>Amplitude and period (a fraction of the duration; 0 for the default) of Elastic eases.</summary>
        public static T SetEase<T>(this T t, Ease ease, float amplitude, float period) where T : Tween
        {
            t.ease = ease;
            t.amplitude = amplitude;
            t.period = period;
            return t;
        }

        /// <summary>Plays the tween <paramref name="loops"/> times, restarting each time; -1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t.loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetAutoKill<T>(this T t, bool autoKillOnCompletion = true) where T : Tween
        {
            t.autoKill = autoKillOnCompletion;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // As DOTween's controls: a null tween is ignored.

        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || t.killed) return;
            if (complete) t.Complete();
            t.killed = true;
            DOTween.tweens.Remove(t);
        }

        /// <summary>Jumps to the end, firing OnComplete. Tweens that loop forever are left alone.</summary>
        public static void Complete(this Tween t)
        {
            if (t == null || t.killed || t.loops < 0) return;
            t.Goto(t.duration * t.loops);
            if (t.autoKill && !t.nested) t.Kill();
        }

        /// <summary>Plays again from the start. Start values taken on the first pass are kept.</summary>
        public static void Restart(this Tween t, bool includeDelay = true)
        {
            if (t == null || t.killed) return;
            t.elapsed = 0f;
            t.loopIndex = 0;
            t.complete = false;
            t.ResetLoop();
            t.playing = true;
        }

        /// <summary>False for a null tween.</summary>
        public static bool IsPlaying(this Tween t) => t != null && !t.killed && t.playing && !t.complete;

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null) t.playing = false;
            return t;
        }

        /// <summary>Resumes a paused tween; a completed one stays completed (use Restart).</summary>
        public static T Play<T>(this T t) where T : Tween
        {
            if (t != null && !t.killed) t.playing = true;
            return t;
        }
    }
}
