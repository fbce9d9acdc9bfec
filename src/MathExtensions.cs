/*
 * Holds stateless vector, angle, bounds and collection helpers. MathUtil adds random directions,
 * angle wrapping and rect scaling, and RenderUtil draws bounds flat in the XY plane. DirectionType
 * is what ToDirectionType returns. The random helpers draw from Unity's shared random generator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public enum DirectionType
{
    None,
    Up,
    Down,
    Left,
    Right,
}

/// <summary>
/// Small maths helpers, most of them extension methods on Unity's types.
/// </summary>
public static class MathExtensions
{
    public static Vector2 XY(this Vector3 v)
    {
        return new Vector2(v.x, v.y);
    }

    public static Vector3 XY0(this Vector2 v)
    {
        return new Vector3(v.x, v.y, 0f);
    }

    public static Vector3 XYZ(this Vector2 v, float z)
    {
        return new Vector3(v.x, v.y, z);
    }

    public static Vector3 WithX(this Vector3 v, float x)
    {
        return new Vector3(x, v.y, v.z);
    }

    public static Vector2 Div(this Vector2 a, Vector2 b)
    {
        // Divides component by component; a zero component in b yields infinity, or NaN for 0/0,
        // by float rules.
        return new Vector2(a.x / b.x, a.y / b.y);
    }

    public static Vector2 Perpendicular(this Vector2 v)
    {
        // Rotates 90 degrees counter-clockwise: (1,0) becomes (0,1).
        return new Vector2(-v.y, v.x);
    }

    public static bool FuzzyEquals(this float a, float b, float epsilon)
    {
        // Inclusive: a difference of exactly epsilon still counts as equal.
        return Mathf.Abs(a - b) <= epsilon;
    }

    /// <summary>
    /// Compares each component on its own.
    /// </summary>
    public static bool FuzzyEquals(this Vector2 a, Vector2 b, float epsilon)
    {
        return FuzzyEquals(a.x, b.x, epsilon) && FuzzyEquals(a.y, b.y, epsilon);
    }

    public static bool FuzzyEquals(this Vector3 a, Vector3 b, float epsilon)
    {
        return FuzzyEquals(a.x, b.x, epsilon) && FuzzyEquals(a.y, b.y, epsilon) && FuzzyEquals(a.z, b.z, epsilon);
    }

    public static int Abs(int value)
    {
        return value < 0 ? -value : value;
    }

    public static int Clamp(this int value, int min, int max)
    {
        // If min is above max, a value below min returns min and any other returns max: Clamp(5,
        // 10, 0) gives 10.
        return value < min ? min : (value > max ? max : value);
    }

    public static float Clamp01(this float value)
    {
        return Mathf.Clamp01(value);
    }

    public static int Round(this float value)
    {
        // Mathf.RoundToInt sends halves to the even integer: 2.5 gives 2 and 3.5 gives 4.
        return Mathf.RoundToInt(value);
    }

    public static int Floor(this float value)
    {
        // Floors toward negative infinity: -0.5 gives -1.
        return Mathf.FloorToInt(value);
    }

    public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta)
    {
        return Vector2.MoveTowards(current, target, maxDistanceDelta);
    }

    /// <summary>
    /// Moves each axis on its own by at most that axis of maxDelta.
    /// </summary>
    public static Vector2 MoveTowards(Vector2 current, Vector2 target, Vector2 maxDelta)
    {
        return new Vector2(Mathf.MoveTowards(current.x, target.x, maxDelta.x), Mathf.MoveTowards(current.y, target.y, maxDelta.y));
    }

    public static bool IsEmpty<T>(this T[] array)
    {
        // A null array throws rather than counting as empty.
        return array.Length == 0;
    }

    /// <summary>
    /// True with the given probability (0 never, 1 always).
    /// </summary>
    public static bool RandomChance(float probability)
    {
        return UnityEngine.Random.value < probability;
    }

    public static float ToAngleRadians(this Vector2 direction)
    {
        // Atan2 takes y first: (0,1) gives PI/2 and (-1,0) gives PI.
        return Mathf.Atan2(direction.y, direction.x);
    }

    public static float ToAngleDegrees(this Vector2 direction)
    {
        return ToAngleRadians(direction) * Mathf.Rad2Deg;
    }

    public static Vector2 ToDirectionFromRadians(this float radians)
    {
        return new Vector2(Mathf.Cos(radians), Mathf.Sin(radians));
    }

    public static Vector2 ToDirectionFromDegrees(this float degrees)
    {
        return ToDirectionFromRadians(degrees * Mathf.Deg2Rad);
    }

    /// <summary>
    /// The dominant axis of the vector; None for a zero vector.
    /// </summary>
    public static DirectionType ToDirectionType(this Vector2 direction)
    {
        // Only an exact zero vector gives None; a tiny vector still has a direction.
        if (direction == Vector2.zero)
            return DirectionType.None;
        // Ties go to the horizontal axis: (1,1) gives Right and (-1,1) gives Left.
        if (Mathf.Abs(direction.x) >= Mathf.Abs(direction.y))
            return direction.x > 0f ? DirectionType.Right : DirectionType.Left;
        return direction.y > 0f ? DirectionType.Up : DirectionType.Down;
    }

    public static bool ContainsXY(this Bounds bounds, Vector2 point)
    {
        Vector3 min = bounds.min, max = bounds.max;
        // Edges count as inside and z is ignored, unlike Bounds.Contains.
        return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
    }

    public static bool IntersectsXY(this Bounds a, Bounds b)
    {
        Vector3 aMin = a.min, aMax = a.max, bMin = b.min, bMax = b.max;
        // Touching edges count as intersecting; z is ignored.
        return aMin.x <= bMax.x && aMax.x >= bMin.x && aMin.y <= bMax.y && aMax.y >= bMin.y;
    }

    public static void SetAlpha(this SpriteRenderer renderer, float alpha)
    {
        // color is a struct returned by value, so it is changed on a copy and then assigned back.
        Color color = renderer.color;
        color.a = alpha;
        renderer.color = color;
    }

    /// <summary>
    /// The first component on the object that implements T.
    /// </summary>
    public static T GetInterface<T>(this GameObject gameObject) where T : class
    {
        // Components are tried in the order GetComponents returns them; the result is null when
        // none implements T.
        foreach (var component in gameObject.GetComponents<Component>())
        {
            var result = component as T;
            if (result != null)
                return result;
        }
        return null;
    }

    /// <summary>
    /// The first component implementing T on the component's object or its parents, as colliders
    /// may sit on a child of what they belong to.
    /// </summary>
    public static T GetInterface<T>(this Component component)
    {
        // GetComponentInParent looks at the component's own object before its parents.
        return component.GetComponentInParent<T>();
    }

    public static T GetAddComponent<T>(this GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        return component != null ? component : gameObject.AddComponent<T>();
    }

    public static T MinByOrDefault<T>(this IEnumerable<T> source, Func<T, float> key)
    {
        // Empty input yields default(T). Only a strictly smaller key replaces the best, so ties
        // keep the earlier item. An item whose key is +infinity or NaN is never chosen, so a
        // source of only such keys also yields default.
        T best = default(T);
        float bestKey = float.PositiveInfinity;
        foreach (var item in source)
        {
            float k = key(item);
            if (k < bestKey)
            {
                best = item;
                bestKey = k;
            }
        }
        return best;
    }

    public static T MaxByOrDefault<T>(this IEnumerable<T> source, Func<T, float> key)
    {
        // Negating the key keeps the first-wins tie rule; a key of -infinity becomes +infinity and
        // is never chosen.
        return source.MinByOrDefault(item => -key(item));
    }
}

public static class MathUtil
{
    public static Vector2 RandomOnUnitCircle()
    {
        return UnityEngine.Random.Range(0f, 2f * Mathf.PI).ToDirectionFromRadians();
    }

    /// <summary>
    /// Wraps an angle in radians into [-PI, PI).
    /// </summary>
    public static float WrapAngle(float radians)
    {
        // Shifts by whole turns: 3PI/2 gives floor(1.25) = 1 turn, so the result is -PI/2; exactly
        // PI maps to -PI.
        return radians - 2f * Mathf.PI * Mathf.Floor((radians + Mathf.PI) / (2f * Mathf.PI));
    }

    /// <summary>
    /// Scales every part of the rect, rounded to whole pixels.
    /// </summary>
    public static Rect ScaleRect(Rect rect, float scale)
    {
        // Each part is rounded on its own, halves going to even: (1,1,3,3) at 0.5 gives (0,0,2,2).
        return new Rect(Mathf.Round(rect.x * scale), Mathf.Round(rect.y * scale), Mathf.Round(rect.width * scale), Mathf.Round(rect.height * scale));
    }
}

/// <summary>
/// Debug drawing of bounds in the XY plane.
/// </summary>
public static class RenderUtil
{
    public static void DrawDebugBoundsXY(Bounds bounds, float duration)
    {
        Vector3 min = bounds.min, max = bounds.max;
        // The four edges are drawn at z = 0, whatever the depth of the bounds.
        Debug.DrawLine(new Vector3(min.x, min.y), new Vector3(max.x, min.y), Color.red, duration);
        Debug.DrawLine(new Vector3(max.x, min.y), new Vector3(max.x, max.y), Color.red, duration);
        Debug.DrawLine(new Vector3(max.x, max.y), new Vector3(min.x, max.y), Color.red, duration);
        Debug.DrawLine(new Vector3(min.x, max.y), new Vector3(min.x, min.y), Color.red, duration);
    }

    public static void DrawGizmoBoundsXY(Bounds bounds, Color color)
    {
        Gizmos.color = color;
        // A zero-depth cube draws as a flat rectangle at the centre z of the bounds.
        Gizmos.DrawWireCube(bounds.center, new Vector3(bounds.size.x, bounds.size.y, 0f));
    }
}
