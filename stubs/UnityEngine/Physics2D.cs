// Stand-in for Unity's Physics2D: overlap and cast queries over the colliders' shapes, and the fixed step that moves bodies and sends trigger messages.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Queries answer from the active, enabled colliders of the loaded scenes, triggers included, filtered by layer mask
    /// (every layer collides with every other). Each fixed step, bodies move by their velocity, then every pair of
    /// overlapping colliders of which at least one is a trigger gets OnTriggerEnter2D / OnTriggerStay2D / OnTriggerExit2D
    /// (a Rigidbody2D is not required). A collider disabled, deactivated or destroyed while touching sends Exit.
    /// </summary>
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        /// <summary>The layer pairs of the collision matrix that do not touch (both orders stored).</summary>
        private static readonly HashSet<(int, int)> ignoredLayers = new HashSet<(int, int)>();

#pragma warning disable CA2255
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Install()
#pragma warning restore CA2255
        {
            Engine.FixedStepHooks.Add(Simulate);
            Engine.ResetHooks.Add(touching.Clear);
            Engine.ResetHooks.Add(ignoredLayers.Clear);
        }

        /// <summary>The collision matrix: trigger messages between the two layers stop (queries are unaffected, as in Unity).</summary>
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            if (ignore) { ignoredLayers.Add((layer1, layer2)); ignoredLayers.Add((layer2, layer1)); }
            else { ignoredLayers.Remove((layer1, layer2)); ignoredLayers.Remove((layer2, layer1)); }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) => ignoredLayers.Contains((layer1, layer2));

        #region Overlap queries

        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
            => OverlapPointAll(point, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers)
            => Colliders(layerMask).Where(c => c.ContainsWorldPoint(point)).ToArray();

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
            => OverlapAreaAll(pointA, pointB, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            Vector2 min = Vector2.Min(pointA, pointB), max = Vector2.Max(pointA, pointB);
            return Colliders(layerMask).Where(c => OverlapsBox(c, min, max)).ToArray();
        }

        /// <summary>Fills <paramref name="results"/> up to its length and returns how many it holds.</summary>
        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(OverlapAreaAll(pointA, pointB, layerMask), results);

        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
            => OverlapBoxAll(point, size, angle, layerMask).FirstOrDefault();

        /// <summary>The angle is ignored: the box is axis-aligned.</summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers)
        {
            Vector2 h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f;
            return OverlapAreaAll(point - h, point + h, layerMask);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Colliders(layerMask).Where(c => OverlapsCircle(c, point, radius)).ToArray();

        private static int Fill(Collider2D[] found, Collider2D[] results)
        {
            int count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }

        #endregion

        #region Casts

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => RaycastAll(origin, direction, distance, layerMask).FirstOrDefault();

        /// <summary>Hits sorted by distance. A ray that starts inside a collider hits it at its origin (distance 0).</summary>
        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => BoxCastAll(origin, Vector2.zero, 0f, direction, distance, layerMask);

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => LinecastAll(start, end, layerMask).FirstOrDefault();

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers)
            => RaycastAll(start, end - start, (end - start).magnitude, layerMask);

        public static RaycastHit2D BoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
            => BoxCastAll(origin, size, angle, direction, distance, layerMask).FirstOrDefault();

        /// <summary>
        /// Sweeps an axis-aligned box (the angle is ignored) from <paramref name="origin"/> along <paramref name="direction"/>.
        /// Each hit's point is the point of the collider's box nearest to the swept box's centre where they touch.
        /// </summary>
        public static RaycastHit2D[] BoxCastAll(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.sqrMagnitude > 0f ? direction.normalized : Vector2.zero;
            Vector2 half = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Colliders(layerMask))
            {
                bool hit;
                float t;
                Vector2 normal, point;
                if (half == Vector2.zero && c.GetWorldCircle(out Vector2 center, out float radius))
                {
                    hit = RayCircle(origin, dir, distance, center, radius, out t, out normal);
                    point = origin + dir * t;
                }
                else
                {
                    // Boxes, polygons and edges are swept as their world box, and a circle is too
                    // whenever the cast box has a size, so casts here can hit a rotated or non-box
                    // shape where Unity's exact shapes would report no hit.
                    if (!c.GetWorldBox(out Vector2 min, out Vector2 max)) continue;
                    hit = RayBox(origin, dir, distance, min - half, max + half, out t, out normal);
                    Vector2 centroid = origin + dir * t;
                    point = Vector2.Min(Vector2.Max(centroid, min), max);
                }
                if (hit) hits.Add(new RaycastHit2D { m_Collider = c, m_Point = point, m_Normal = normal, m_Distance = t });
            }
            return hits.OrderBy(h => h.m_Distance).ToArray();
        }

        /// <summary>Slab test; t is the distance along the unit direction.</summary>
        private static bool RayBox(Vector2 origin, Vector2 dir, float distance, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = Vector2.zero;
            if (origin.x >= min.x && origin.x <= max.x && origin.y >= min.y && origin.y <= max.y)
            {
                normal = -dir;
                return true;
            }
            float tMin = 0f, tMax = distance;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = origin[axis], d = dir[axis];
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < min[axis] || o > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - o) / d, t2 = (max[axis] - o) / d;
                float near = Mathf.Min(t1, t2), far = Mathf.Max(t1, t2);
                if (near > tMin)
                {
                    tMin = near;
                    normal = axis == 0 ? new Vector2(-Mathf.Sign(d), 0f) : new Vector2(0f, -Mathf.Sign(d));
                }
                tMax = Mathf.Min(tMax, far);
                if (tMin > tMax) return false;
            }
            t = tMin;
            return true;
        }

        private static bool RayCircle(Vector2 origin, Vector2 dir, float distance, Vector2 center, float radius, out float t, out Vector2 normal)
        {
            t = 0f;
            Vector2 m = origin - center;
            float c = m.sqrMagnitude - radius * radius;
            if (c <= 0f)
            {
                normal = -dir;
                return true;
            }
            normal = Vector2.zero;
            float b = Vector2.Dot(m, dir);
            float disc = b * b - c;
            if (b > 0f || disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t > distance) return false;
            normal = (origin + dir * t - center).normalized;
            return true;
        }

        #endregion

        #region Shapes

        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (var c in Engine.LiveComponents())
                if (c is Collider2D col && col.isActiveAndEnabled && (layerMask & (1 << col.gameObject.layer)) != 0)
                    yield return col;
        }

        private static bool OverlapsBox(Collider2D c, Vector2 min, Vector2 max)
        {
            if (c.GetWorldCircle(out Vector2 center, out float radius))
                return (Vector2.Min(Vector2.Max(center, min), max) - center).sqrMagnitude <= radius * radius;
            if (!c.GetWorldBox(out Vector2 cMin, out Vector2 cMax)) return false;
            return cMin.x <= max.x && cMax.x >= min.x && cMin.y <= max.y && cMax.y >= min.y;
        }

        private static bool OverlapsCircle(Collider2D c, Vector2 center, float radius)
        {
            if (c.GetWorldCircle(out Vector2 other, out float r))
                return (other - center).sqrMagnitude <= (r + radius) * (r + radius);
            if (!c.GetWorldBox(out Vector2 min, out Vector2 max)) return false;
            return (Vector2.Min(Vector2.Max(center, min), max) - center).sqrMagnitude <= radius * radius;
        }

        private static bool Overlaps(Collider2D a, Collider2D b)
        {
            if (a.GetWorldCircle(out Vector2 center, out float radius)) return OverlapsCircle(b, center, radius);
            if (!a.GetWorldBox(out Vector2 min, out Vector2 max)) return false;
            return OverlapsBox(b, min, max);
        }

        #endregion

        #region Simulation

        private static void Simulate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (var c in Engine.LiveComponents())
                if (c is Rigidbody2D body && body.gameObject.activeInHierarchy) body.Simulate(dt);
            UpdateTriggers();
        }

        private static void UpdateTriggers()
        {
            var colliders = Colliders(AllLayers).ToArray();
            var bodies = colliders.Select(c => c.attachedRigidbody).ToArray();
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < colliders.Length; i++)
            {
                for (int j = i + 1; j < colliders.Length; j++)
                {
                    Collider2D a = colliders[i], b = colliders[j];
                    // Two solid colliders never touch here: they pass through each other, and no
                    // OnCollisionEnter2D, OnCollisionStay2D or OnCollisionExit2D message is sent,
                    // unlike Unity.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject || (bodies[i] != null && bodies[i] == bodies[j])) continue;
                    if (ignoredLayers.Contains((a.gameObject.layer, b.gameObject.layer))) continue;
                    if (!Overlaps(a, b)) continue;
                    var pair = a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
                    now.Add(pair);
                }
            }

            var exits = touching.Where(p => !now.Contains(p)).ToArray();
            var previous = new HashSet<(Collider2D, Collider2D)>(touching);
            touching.Clear();
            touching.UnionWith(now);

            foreach (var (a, b) in exits) Send(a, b, "OnTriggerExit2D");
            foreach (var pair in now)
                Send(pair.Item1, pair.Item2, previous.Contains(pair) ? "OnTriggerStay2D" : "OnTriggerEnter2D");
        }

        /// <summary>Each side hears of the other, on its collider's GameObject and its body's, if active.</summary>
        private static void Send(Collider2D a, Collider2D b, string message)
        {
            SendTo(a, b, message);
            SendTo(b, a, message);
        }

        private static void SendTo(Collider2D self, Collider2D other, string message)
        {
            if (ReferenceEquals(self, null) || self.isDestroyed || self.gameObject == null || !self.gameObject.activeInHierarchy) return;
            SendToObject(self.gameObject, other, message);
            var body = self.attachedRigidbody;
            if (body != null && body.gameObject != self.gameObject) SendToObject(body.gameObject, other, message);
        }

        private static void SendToObject(GameObject go, Collider2D other, string message)
        {
            foreach (var c in go.GetComponents<MonoBehaviour>())
            {
                if (c.isDestroyed || !go.activeInHierarchy) continue;
                Engine.SendMessage(c, message, other, true);
            }
        }

        #endregion
    }
}
