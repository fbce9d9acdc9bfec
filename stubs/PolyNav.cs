// Stand-in for the PolyNav 2D navigation plug-in: the map's walkable area is the polygon of its PolygonCollider2D, less the polygons of the enabled obstacles.
using System.Collections.Generic;
using UnityEngine;

/// <summary>While enabled, cuts the polygon of the PolygonCollider2D on its object out of the map.</summary>
public class PolyNavObstacle : MonoBehaviour
{
    internal static readonly List<PolyNavObstacle> Enabled = new List<PolyNavObstacle>();

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.ResetHooks.Add(() => Enabled.Clear());
    }

    private void OnEnable() => Enabled.Add(this);

    private void OnDisable() => Enabled.Remove(this);
}

public class PolyNav2D : MonoBehaviour
{
    /// <summary>How far from an edge a point still counts as on it (and valid: on the map's edges as on an obstacle's).</summary>
    private const float Edge = 1e-3f;

    private static PolyNav2D currentMap;

    /// <summary>The map of the loaded scene: the last one that woke, while it lives.</summary>
    public static PolyNav2D current => currentMap;

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Install()
    {
        Engine.ResetHooks.Add(() => currentMap = null);
    }

    private void Awake()
    {
        currentMap = this;
    }

    private void OnDestroy()
    {
        if (ReferenceEquals(currentMap, this)) currentMap = null;
    }

    /// <summary>Inside the map's polygon and inside no enabled obstacle's.</summary>
    public bool PointIsValid(Vector2 point)
    {
        if (!Inside(GetComponent<PolygonCollider2D>(), point, true)) return false;
        foreach (var obstacle in PolyNavObstacle.Enabled)
            if (Inside(obstacle.GetComponent<PolygonCollider2D>(), point, false)) return false;
        return true;
    }

    /// <summary>The closest point on the edges of the map and of the enabled obstacles: the closest valid one, if any is.</summary>
    public Vector2 GetCloserEdgePoint(Vector2 point)
    {
        var polygons = new List<PolygonCollider2D> { GetComponent<PolygonCollider2D>() };
        foreach (var obstacle in PolyNavObstacle.Enabled) polygons.Add(obstacle.GetComponent<PolygonCollider2D>());
        Vector2 best = point, bestValid = point;
        float bestDistance = float.MaxValue, bestValidDistance = float.MaxValue;
        foreach (var polygon in polygons)
        {
            foreach (var (a, b) in Edges(polygon))
            {
                Vector2 closest = Closest(a, b, point);
                float distance = (closest - point).sqrMagnitude;
                if (distance < bestDistance) { best = closest; bestDistance = distance; }
                if (distance < bestValidDistance && PointIsValid(closest)) { bestValid = closest; bestValidDistance = distance; }
            }
        }
        return bestValidDistance < float.MaxValue ? bestValid : best;
    }

    /// <summary>Inside the polygon; a point on an edge counts as inside when onEdge says so.</summary>
    private static bool Inside(PolygonCollider2D polygon, Vector2 point, bool onEdge)
    {
        foreach (var (a, b) in Edges(polygon))
            if ((Closest(a, b, point) - point).sqrMagnitude <= Edge * Edge) return onEdge;
        return polygon.OverlapPoint(point);
    }

    /// <summary>The edges of every path of the polygon, in world space.</summary>
    private static IEnumerable<(Vector2, Vector2)> Edges(PolygonCollider2D polygon)
    {
        for (int i = 0; i < polygon.pathCount; i++)
        {
            Vector2[] path = polygon.GetPath(i);
            for (int j = 0, k = path.Length - 1; j < path.Length; k = j++)
                yield return (polygon.transform.TransformPoint(path[k] + polygon.offset), polygon.transform.TransformPoint(path[j] + polygon.offset));
        }
    }

    private static Vector2 Closest(Vector2 a, Vector2 b, Vector2 point)
    {
        Vector2 ab = b - a;
        float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector2.Dot(point - a, ab) / ab.sqrMagnitude) : 0f;
        return a + ab * t;
    }
}
