using UnityEngine;

namespace CytaDex
{
    /// <summary>
    /// Represents a directed edge in a convex polygon (trapezoid).
    /// </summary>
    public class Edge
    {
        /// <summary>
        /// Edges form a ring, and the last edge's next wraps to the first. An edge stores only its
        /// start point, and its end point is next's start.
        /// </summary>
        public Edge next;
        /// <summary>
        /// This is the same segment seen from the neighbouring polygon, running the other way. It
        /// is set by AttachTo.
        /// </summary>
        public Edge twin;
        Vector2 point;
        public Poly poly;


        /// <summary>
        /// Scratch state for Path.Generate, overwritten on every search. Two searches at once over
        /// the same edges would overwrite each other's values.
        /// </summary>
        public float fScore;
        public float gScore;
        public Vector2 projection;
        public Edge parent;


        public Edge(Poly poly, Vector2 point)
        {
            this.poly = poly;
            this.point = point;
        }

        /// <summary>
        /// Sets the provided arguments to the two endpoints of the edge.
        /// </summary>
        /// <param name="start">Start of directed edge.</param>
        /// <param name="end">End of directed edge.</param>
        public void GetEndPoints(out Vector2 start, out Vector2 end)
        {
            start = point;
            end = next.point;
        }

        /// <summary>
        /// Twins must have reversed endpoints: this start equals the other's end, and this end
        /// equals the other's start. This is checked only in debug builds, and only this.twin is
        /// set, so call it from both sides.
        /// </summary>
        public void AttachTo(Edge other)
        {
            if (Debug.isDebugBuild)
            {
                Vector2 start, end;
                GetEndPoints(out start, out end);
                Vector2 otherStart, otherEnd;
                other.GetEndPoints(out otherStart, out otherEnd);
                if (start != otherEnd)
                {
                    Debug.LogError("Trying to attach edges which are not physically connected");
                }
                if(end != otherStart)
                {
                    Debug.LogError("Trying to attach edges which are not physically connected");
                }
            }

            twin = other;
        }

        /// <summary>
        /// Projects the provided point to a point on this edge.
        /// </summary>
        public Vector2 Project(Vector2 point)
        {
            Vector2 start, end;
            GetEndPoints(out start, out end);

            // A zero-length edge would divide by zero below.
            if (start == end)
            {
                return start;
            }

            Vector2 edge = end - start;

            // t is 0 at start and 1 at end. Example: start (0,0), end (4,0), point (1,3) gives t =
            // 4/16 = 0.25, so the result is (1,0).
            float t = Vector2.Dot(point - start, edge) / Vector2.Dot(edge, edge);

            if (t <= 0)
            {
                return start;
            }

            if (t >= 1)
            {
                return end;
            }

            return start + edge * t;
        }

        public float DistanceTo(Vector2 point)
        {
            var projection = Project(point);
            return Vector2.Distance(point, projection);
        }

        public float DistanceSquaredTo(Vector2 point)
        {
            var projection = Project(point);
            return Vector2.SqrMagnitude(projection - point);
        }

        /// <summary>
        /// A point on the inner side comes back unchanged. A point outside snaps to the nearest
        /// point of the segment.
        /// </summary>
        public Vector2 Clip(Vector2 point)
        {
            if (!IsPointInside(point))
            {
                return Project(point);
            }
            return point;
        }

        /// <summary>
        /// Returns true of the provided point is to the left of the edge,
        /// false if it is to the right.
        /// </summary>
        public bool IsPointInside(Vector2 point)
        {
            Vector2 start, end;
            GetEndPoints(out start, out end);

            if (Debug.isDebugBuild && start == end)
            {
                Debug.LogError("Cannot check side of degenerate edge");
            }

            Vector2 normal = MathExtensions.Perpendicular(end - start);
            Vector2 path = point - start;

            // A point exactly on the edge's line counts as inside.
            return Vector2.Dot(normal, path) >= 0;
        }
    }
}
