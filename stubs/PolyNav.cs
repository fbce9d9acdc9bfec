// Stand-in for the PolyNav 2D navigation plug-in: obstacles are plain components, and the navigation map takes every point as valid.
using UnityEngine;

public class PolyNavObstacle : MonoBehaviour
{
}

public class PolyNav2D : MonoBehaviour
{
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

    /// <summary>Stand-in: the map has no walls, so every point is valid.</summary>
    public bool PointIsValid(Vector2 point) => true;

    /// <summary>Stand-in: with every point valid, the closest valid point is the point itself.</summary>
    public Vector2 GetCloserEdgePoint(Vector2 point) => point;
}
