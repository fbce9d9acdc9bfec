// Stand-in for Unity's 2D colliders and Rigidbody2D: shapes placed by their transform, a body that moves by its velocity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A 2D shape on its GameObject. The stand-in tests circles as circles, boxes, polygons and edges by their
    /// axis-aligned world box (a box's and a polygon's point tests are exact).
    /// </summary>
    public abstract class Collider2D : Behaviour
    {
        private bool m_IsTrigger;
        private Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }

        public Vector2 offset { get => m_Offset; set => m_Offset = value; }

        /// <summary>The Rigidbody2D on this GameObject or the nearest parent, or null.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        /// <summary>The world axis-aligned box of the shape (z: the transform's, with no depth).</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 position = transform.position;
                if (!GetWorldBox(out Vector2 min, out Vector2 max)) return new Bounds(position, Vector3.zero);
                var b = new Bounds();
                b.SetMinMax(new Vector3(min.x, min.y, position.z), new Vector3(max.x, max.y, position.z));
                return b;
            }
        }

        public bool OverlapPoint(Vector2 point) => ContainsWorldPoint(point);

        /// <summary>The world axis-aligned box; false when the shape is empty (a polygon or edge with no points).</summary>
        internal abstract bool GetWorldBox(out Vector2 min, out Vector2 max);

        internal virtual bool GetWorldCircle(out Vector2 center, out float radius)
        {
            center = Vector2.zero;
            radius = 0f;
            return false;
        }

        internal virtual bool ContainsWorldPoint(Vector2 point)
        {
            if (!GetWorldBox(out Vector2 min, out Vector2 max)) return false;
            return point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }

        /// <summary>The box around local points placed by the transform.</summary>
        internal bool BoxOfLocalPoints(IEnumerable<Vector2> points, out Vector2 min, out Vector2 max)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            min = new Vector2(float.MaxValue, float.MaxValue);
            max = new Vector2(float.MinValue, float.MinValue);
            bool any = false;
            foreach (var p in points)
            {
                Vector2 w = m.MultiplyPoint3x4(p + m_Offset);
                min = Vector2.Min(min, w);
                max = Vector2.Max(max, w);
                any = true;
            }
            if (!any) min = max = Vector2.zero;
            return any;
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = Vector2.one;

        public Vector2 size { get => m_Size; set => m_Size = value; }

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            Vector2 h = m_Size * 0.5f;
            return BoxOfLocalPoints(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }, out min, out max);
        }

        internal override bool ContainsWorldPoint(Vector2 point)
        {
            Vector2 local = (Vector2)transform.InverseTransformPoint(point) - offset;
            Vector2 h = m_Size * 0.5f;
            return Mathf.Abs(local.x) <= Mathf.Abs(h.x) && Mathf.Abs(local.y) <= Mathf.Abs(h.y);
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        private float m_Radius = 0.5f;

        public float radius { get => m_Radius; set => m_Radius = value; }

        internal override bool GetWorldCircle(out Vector2 center, out float radius)
        {
            center = transform.TransformPoint(offset);
            Vector3 scale = transform.lossyScale;
            radius = m_Radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            return true;
        }

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            GetWorldCircle(out Vector2 c, out float r);
            min = c - new Vector2(r, r);
            max = c + new Vector2(r, r);
            return true;
        }

        internal override bool ContainsWorldPoint(Vector2 point)
        {
            GetWorldCircle(out Vector2 c, out float r);
            return (point - c).sqrMagnitude <= r * r;
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        private List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };

        public int pathCount
        {
            get => m_Paths.Count;
            set
            {
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
                if (m_Paths.Count > value) m_Paths.RemoveRange(value, m_Paths.Count - value);
            }
        }

        /// <summary>Path 0.</summary>
        public Vector2[] points
        {
            get => GetPath(0);
            set => SetPath(0, value);
        }

        public Vector2[] GetPath(int index)
        {
            if (index < 0 || index >= m_Paths.Count) throw new ArgumentOutOfRangeException(nameof(index), "Path " + index + " does not exist.");
            return (Vector2[])m_Paths[index].Clone();
        }

        public void SetPath(int index, Vector2[] points)
        {
            if (index < 0) throw new ArgumentOutOfRangeException(nameof(index));
            if (index >= m_Paths.Count) pathCount = index + 1;
            m_Paths[index] = points != null ? (Vector2[])points.Clone() : new Vector2[0];
        }

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max)
        {
            var all = new List<Vector2>();
            foreach (var path in m_Paths) all.AddRange(path);
            return BoxOfLocalPoints(all, out min, out max);
        }

        internal override bool ContainsWorldPoint(Vector2 point)
        {
            Vector2 p = (Vector2)transform.InverseTransformPoint(point) - offset;
            bool inside = false;
            foreach (var path in m_Paths)
            {
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                {
                    Vector2 a = path[i], b = path[j];
                    if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x) inside = !inside;
                }
            }
            return inside;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };

        public Vector2[] points
        {
            get => (Vector2[])m_Points.Clone();
            set => m_Points = value != null ? (Vector2[])value.Clone() : new Vector2[0];
        }

        public int pointCount => m_Points.Length;

        internal override bool GetWorldBox(out Vector2 min, out Vector2 max) => BoxOfLocalPoints(m_Points, out min, out max);
    }

    /// <summary>
    /// A body that moves its transform by its velocity each fixed step. Forces change the velocity (F / mass × step)
    /// unless the body is kinematic; drag slows it as Unity's does. No gravity, no collision response.
    /// </summary>
    public sealed class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;
        private bool m_IsKinematic;
        private float m_Mass = 1f;
        private float m_Drag;
        [NonSerialized] internal Vector2 pendingForce;

        public Vector2 velocity { get => m_Velocity; set => m_Velocity = value; }

        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }

        public float mass { get => m_Mass; set => m_Mass = value; }

        public float drag { get => m_Drag; set => m_Drag = value; }

        public Vector2 position
        {
            get => transform.position;
            // The position is read from and written to the transform at once, while Unity's body
            // keeps its own position and updates the transform only after the next simulation
            // step.
            set { Vector3 p = transform.position; transform.position = new Vector3(value.x, value.y, p.z); }
        }

        public void AddForce(Vector2 force) { pendingForce += force; }

        /// <summary>
        /// Does nothing in this stub, where no body ever sleeps; Unity's call wakes a sleeping
        /// body.
        /// </summary>
        public void WakeUp() { }

        internal void Simulate(float dt)
        {
            if (!m_IsKinematic)
            {
                if (m_Mass > 0f) m_Velocity += pendingForce / m_Mass * dt;
                if (m_Drag > 0f) m_Velocity *= 1f / (1f + dt * m_Drag);
            }
            pendingForce = Vector2.zero;
            if (m_Velocity.x != 0f || m_Velocity.y != 0f) position += m_Velocity * dt;
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Distance;

        public Collider2D collider => m_Collider;
        public Vector2 point { get => m_Point; set => m_Point = value; }
        public Vector2 normal { get => m_Normal; set => m_Normal = value; }
        public float distance { get => m_Distance; set => m_Distance = value; }
        public Transform transform => m_Collider != null ? m_Collider.transform : null;
        public Rigidbody2D rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;

        public static implicit operator bool(RaycastHit2D hit) => hit.m_Collider != null;
    }
}
