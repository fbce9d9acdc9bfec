// Stand-in for DOTween (Demigiant): the shortcut extension methods on Transform and on faded or coloured components.
using System;
using System.Reflection;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Shortcuts that tween a member of the component they are called on; that component is the tween's target.</summary>
    public static class ShortcutExtensions
    {
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.position, v => target.position = v, endValue, duration, snapping);

        public static Tweener DOMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.position.y, y => { var p = target.position; p.y = y; target.position = p; }, endValue, duration, snapping);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
            => Vector(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, snapping);

        public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
            => Float(target, () => target.localPosition.y, y => { var p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration, snapping);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
            => Vector(target, () => target.localScale, v => target.localScale = v, endValue, duration, false);

        /// <summary>Turns the world rotation to the given Euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            Func<Vector3, Vector3, float, Vector3> lerp = Vector3.LerpUnclamped;
            if (mode == RotateMode.Fast)
                lerp = (a, b, t) => a + new Vector3(Mathf.DeltaAngle(a.x, b.x), Mathf.DeltaAngle(a.y, b.y), Mathf.DeltaAngle(a.z, b.z)) * t;
            return DOTween.Add(new ValueTweener<Vector3>(() => target.eulerAngles, v => target.eulerAngles = v, endValue, duration, lerp), target);
        }

        /// <summary>Shakes the local position; it ends back where it started.</summary>
        public static Tweener DOShakePosition(this Transform target, float duration, Vector3 strength, int vibrato = 10, float randomness = 90f, bool snapping = false)
            => DOTween.Add(new ShakeTweener(() => target.localPosition, v => target.localPosition = snapping ? Round(v) : v, duration, strength, vibrato, randomness), target);

        /// <summary>
        /// Fades a component's <c>alpha</c> (CanvasGroup) or the alpha of its <c>color</c> (SpriteRenderer, Graphic, ...).
        /// The member is found by name so that this file does not depend on the renderer and UI stand-ins.
        /// </summary>
        public static Tweener DOFade(this Component target, float endValue, float duration)
        {
            // DOTween offers DOFade and DOColor only on specific types such as SpriteRenderer,
            // CanvasGroup and Graphic, so a wrong target fails to compile. This stub instead
            // accepts any Component, looks the member up by name at run time, and throws
            // ArgumentException when none fits.
            var alpha = Member(target, "alpha", typeof(float));
            if (alpha != null)
                return Float(target, () => (float)alpha.Get(), a => alpha.Set(a), endValue, duration, false);
            var color = Member(target, "color", typeof(Color)) ?? throw new ArgumentException(target.GetType().Name + " has no alpha or color to fade.");
            return Float(target, () => ((Color)color.Get()).a, a => { var c = (Color)color.Get(); c.a = a; color.Set(c); }, endValue, duration, false);
        }

        /// <summary>Tweens a component's <c>color</c> (SpriteRenderer, Graphic, ...).</summary>
        public static Tweener DOColor(this Component target, Color endValue, float duration)
        {
            var color = Member(target, "color", typeof(Color)) ?? throw new ArgumentException(target.GetType().Name + " has no color.");
            return DOTween.Add(new ValueTweener<Color>(() => (Color)color.Get(), c => color.Set(c), endValue, duration, Color.LerpUnclamped), target);
        }

        private static Tweener Float(object target, Func<float> getter, Action<float> setter, float endValue, float duration, bool snapping)
            => DOTween.Add(new ValueTweener<float>(() => getter(), v => setter(snapping ? Mathf.Round(v) : v), endValue, duration, Mathf.LerpUnclamped), target);

        private static Tweener Vector(object target, Func<Vector3> getter, Action<Vector3> setter, Vector3 endValue, float duration, bool snapping)
            => DOTween.Add(new ValueTweener<Vector3>(() => getter(), v => setter(snapping ? Round(v) : v), endValue, duration, Vector3.LerpUnclamped), target);

        private static Vector3 Round(Vector3 v) => new Vector3(Mathf.Round(v.x), Mathf.Round(v.y), Mathf.Round(v.z));

        private sealed class Accessor
        {
            public Func<object> Get;
            public Action<object> Set;
        }

        private static Accessor Member(object target, string name, Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance;
            var property = target.GetType().GetProperty(name, flags, null, type, Type.EmptyTypes, null);
            if (property != null && property.CanRead && property.CanWrite)
                return new Accessor { Get = () => property.GetValue(target), Set = v => property.SetValue(target, v) };
            var field = target.GetType().GetField(name, flags);
            if (field != null && field.FieldType == type)
                return new Accessor { Get = () => field.GetValue(target), Set = v => field.SetValue(target, v) };
            return null;
        }
    }
}
