/*
 * Finds a route between two points across a mesh of convex polygons, using an A* search whose
 * nodes are polygon edges instead of polygons. Generate first puts every edge of the start polygon
 * in the open queue. It then keeps expanding the lowest-fScore edge by crossing to its twin and
 * scoring each edge of the polygon beyond. Scores, projections and parent links are stored on the
 * Edge objects themselves, so each call overwrites what the previous search left there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CytaDex
{
    public class Path
    {
        private Vector2 goalLocation;
        private Vector2 startLocation;
        private Stack<Edge> edgeStack = new Stack<Edge>();

        public Path(Vector2 startLocation, Vector2 goalLocation)
        {
            this.startLocation = startLocation;
            this.goalLocation = goalLocation;
        }

        public static Path Generate(Poly startPoly, Vector2 startLocation,
            Poly goalPoly, Vector2 goalLocation, float agentSize)
        {
            var closed = new HashSet<Edge>();
            var open = new PriorityQueue<Edge, float>();

            var trailingEdge = startPoly.FirstEdge;
            do
            {
                // Seed cost is the straight distance to the nearest point on the edge; start (0,0)
                // with edge (2,-1)-(2,1) gives projection (2,0), gScore 2, and with goal (5,0) an
                // fScore of 5.
                trailingEdge.projection = trailingEdge.Project(startLocation);
                trailingEdge.gScore = Vector2.Distance(startLocation, trailingEdge.projection);
                trailingEdge.fScore = trailingEdge.gScore + trailingEdge.DistanceTo(goalLocation);
                // A null parent marks a seed edge and ends the parent walk when the path is built.
                trailingEdge.parent = null;
                open.Enqueue(trailingEdge, trailingEdge.fScore);
                trailingEdge = trailingEdge.next;
            } while (trailingEdge != startPoly.FirstEdge);


            while (open.Count > 0)
            {
                // Peek at the best scoring node at the front
                // of the priority queue.
                trailingEdge = open.Peek().Value;

                // The goal test is made on peek, before dequeuing, so the search ends as soon as
                // the cheapest edge lies in the goal polygon; if the start polygon is the goal
                // polygon, the path comes back empty.
                if (trailingEdge.poly == goalPoly)
                {
                    var path = new Path(startLocation, goalLocation);
                    var edge = trailingEdge.parent; // Don't include the starting edge in the path
                    // Pushing edges while walking back toward the start leaves the start polygon's
                    // edge on top, so Pop yields edges in travel order.
                    while (edge != null)
                    {
                        path.Push(edge);
                        edge = edge.parent;
                    }
                    return path;
                }

                open.Dequeue();

                closed.Add(trailingEdge);

                // An outer wall has no twin: there is nothing to cross into.
                if (trailingEdge.twin == null)
                    continue;

                // This visits every edge of the adjacent polygon, starting with the twin itself,
                // which shares the segment and so adds zero distance.
                var neighbour = trailingEdge.twin;
                do
                {
                    // Skip any neighbors that are already in the closed set
                    if (closed.Contains(neighbour))
                    {
                        neighbour = neighbour.next;
                        continue;
                    }

                    // The neighbour is reached at its point nearest to where the current edge was
                    // reached, so cost is a chain of straight hops between successive projections.
                    var clippedProjection = neighbour.Project(trailingEdge.projection);

                    // Distance travelled to current edge by passing
                    // through this neigbour edge
                    float gScore = trailingEdge.gScore
                        + Vector2.Distance(trailingEdge.projection, clippedProjection);

                    // True if neighbour is already discovered
                    bool contains = open.Contains(neighbour);

                    // The stored gScore is compared only when the neighbour is in the open set,
                    // because an undiscovered edge may still hold a value from an earlier search.
                    if (!contains || gScore < neighbour.gScore)
                    {
                        neighbour.parent = trailingEdge;
                        neighbour.gScore = gScore;
                        neighbour.projection = clippedProjection;
                        neighbour.fScore = neighbour.gScore + neighbour.DistanceTo(goalLocation);

                        if (!contains)
                        {
                            open.Enqueue(neighbour, neighbour.fScore);
                        }
                        else
                        {
                            // Adjust priority
                            open.Remove(neighbour);
                            open.Enqueue(neighbour, neighbour.fScore);
                        }
                    }
                    neighbour = neighbour.next;
                } while (neighbour != trailingEdge.twin);
            }

            // The open set ran out without reaching the goal polygon, so there is no route.
            return null;
        }

        public int Count
        {
            get { return edgeStack.Count; }
        }

        public void Push(Edge edge)
        {
            edgeStack.Push(edge);
        }

        public Edge Peek()
        {
            // Unlike Stack<T>.Peek and Pop, an empty path returns null here instead of throwing.
            if (edgeStack.Count == 0)
            {
                return null;
            }

            return edgeStack.Peek();
        }

        public Edge Pop()
        {
            if (edgeStack.Count == 0)
            {
                return null;
            }

            return edgeStack.Pop();
        }
    }
}
