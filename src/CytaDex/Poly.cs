using System;
using UnityEngine;

namespace CytaDex
{
    /// <summary>
    /// A convex polygon stored as a ring of edges, one per vertex, in counter-clockwise order.
    /// </summary>
    public class Poly
    {
        Edge first;
        Edge last;

        public Poly() { }

        /// <summary>
        /// Only path 0 of the collider is used. An empty path leaves the polygon with no edges.
        /// </summary>
        public static Poly CreateFromPolygonCollider(PolygonCollider2D collider)
        {
            var poly = new Poly();
            Vector2[] points = collider.GetPath(0);
            foreach (Vector2 point in points)
            {
                poly.AddPoint(point);
            }

            return poly;
        }

        public Edge FirstEdge
        {
            get { return first; }
        }

        /// <summary>
        /// Access one of the edges in this polygon by index.
        /// </summary>
        /// <param name="index">Index of the edge.</param>
        /// <returns>The edge at the provided index.</returns>
        public Edge this[int index]
        {
            // The index has no upper bound and wraps around the ring, so index 5 on a four-edge
            // polygon returns edge 1.
            get
            {
                if (index < 0)
                {
                    throw new ArgumentException("Edge index must be non-negative");
                }
                var edge = first;
                while (index > 0)
                {
                    edge = edge.next;
                    index--;
                }
                return edge;
            }
        }

        /// <summary>
        /// Adds a new point to the end of this polygon.
        /// </summary>
        /// <param name="point">Point to be added, assumed to be added in counter-clock wise order.</param>
        public void AddPoint(Vector2 point)
        {
            var edge = new Edge(this, point);

            if(last == null)
            {
                first = edge;
                last = edge;
            }
            else
            {
                last.next = edge;
                last = edge;
            }
            // The ring is closed after every add. With a single point, the edge is its own next
            // and has zero length.
            last.next = first;
        }

        /// <summary>
        /// Returns true if the provided point is within this polygon.
        /// </summary>
        public bool Contains(Vector2 point)
        {
            var edge = first;
            do
            {
                if(!edge.IsPointInside(point))
                {
                    return false; // Fail fast if not in this polygon
                }
                edge = edge.next;
            } while (edge != first);
            return true;
        }

        /// <summary>
        /// Projects the provided point onto the border defined
        /// by this polygon.  Useful for finding a projection onto the
        /// NavMesh when extending enough to travel outside it, starting on
        /// at a point where this is not possible.
        /// 
        /// This function is slower.  Use Contains when possible.
        /// </summary>
        public Vector2 Clamp(Vector2 point)
        {
            var edge = first;
            float distSq;
            Edge closestEdge = null;
            float bestDistSq = Mathf.Infinity;
            do
            {
                distSq = edge.DistanceSquaredTo(point);
                if(distSq < bestDistSq)
                {
                    bestDistSq = distSq;
                    closestEdge = edge;
                }
                edge = edge.next;
            } while (edge != first);

            return closestEdge.Project(point);
        }
    }
}
