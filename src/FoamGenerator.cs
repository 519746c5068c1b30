/*
 * Builds a Foam from circular bubble seeds. build gives every pair of seeds whose gap is within
 * the collapse distance a wall near their radical line, sorts each bubble's walls by angle, and
 * merges nearby wall ends. It then extends or bridges the remaining gaps between consecutive walls
 * with walls facing outside. ConvertToFoam creates one cell per seed and stores it on the seed. It
 * then turns the shared private vertices and walls into Foam vertices and edges, making each only
 * once. preconditioner can thin overlapping seeds beforehand.
 */
using System;
using System.Collections.Generic;
using Unity.IL2CPP.CompilerServices;
using UnityEngine;
using VectorExtensions;

[Il2CppSetOption(Option.NullChecks, false)]
[Il2CppSetOption(Option.ArrayBoundsChecks, false)]
public class FoamGenerator {
    /// <summary>
    /// Wall between b0 and b1, where a null b1 means the outside. _edge caches the Foam edge, so a
    /// wall shared by two bubbles is converted once.
    /// </summary>
    private class Edge
    {
        public Bubble b0;
        public Bubble b1;
        public Vertex v0;
        public Vertex v1;
        public Foam.Edge _edge;

        public Edge(Bubble b0, Bubble b1){
            this.b0 = b0;
            this.b1 = b1;
        }

        /// <summary>
        /// Registers itself with both end vertices so merging a vertex can repoint this wall.
        /// </summary>
        public Edge(Bubble b0, Bubble b1, Vertex v0, Vertex v1) : this (b0, b1) {
            this.v0 = v0;
            v0.edges.Add (this);
            this.v1 = v1;
            v1.edges.Add (this);
        }

        public Vertex this[int n] {
            get { return n == 0 ? v0 : v1; }
            set {
                if (n == 0) v0 = value; else v1 = value;
            }
        }

        /// <summary>
        /// Ends as seen from bubble b: for b0 index i is v_i, and for the other bubble the order is
        /// reversed, e.g. e[b1, 0] is v1. Each bubble thus walks its walls in its own winding.
        /// </summary>
        public Vertex this[Bubble b, int i] {
            get {
                return b == b0 ? this[i] : this[1 - i];
            }
            set {
                if (b == b0) this[i] = value; else this[1 - i] = value;
            }
        }

        /// <summary>
        /// Unit vector from the wall's start to its end in b's winding.
        /// </summary>
        public Vector2 Direction(Bubble b){
            return b == b0 ? (v1.point - v0.point).normalized : (v0.point - v1.point).normalized;
        }

        public Vector2 perp{
            get { return (v1.point - v0.point).Perpendicular().normalized; }
        }
    }

    private class Vertex
    {
        public Vector2 point;
        public Foam.Vertex _vert;
        public List<Edge> edges = new List<Edge>(3);

        public Vertex(Vector2 point){
            this.point = point;
        }

        public float x { get { return point.x; } }
        public float y { get { return point.y; } }
        static public implicit operator Vector2(Vertex v){
            return v.point;
        }
        /// <summary>
        /// Repoints every listed edge from this vertex to replacement. An edge that becomes
        /// zero-length is dropped from this list, with i decremented so the next edge isn't
        /// skipped. Bubble lists still hold such edges until build's self-loop checks remove them.
        /// </summary>
        public void Replace(Vertex replacement){
            for (int i = 0; i < edges.Count; i++) {
                var e = edges [i];
                if (e.v0 == this) e.v0 = replacement;
                if (e.v1 == this) e.v1 = replacement;
                if (e.v0 == e.v1) {
                    edges.RemoveAt (i--);
                }
            }
        }
    }

    private class Bubble
    {
        public BubbleSeed seed;
        public List<Edge> edges = new List<Edge>(3);
        public Bubble(BubbleSeed seed){
            this.seed = seed;
        }
        public Vector2 center { get { return seed.center; } }
        public float radius { get { return seed.radius; } }
    }

    /// <summary>
    /// Orders a bubble's walls by descending angle of their start vertex around its center, using
    /// the end vertex's angle to break ties.
    /// </summary>
    private class EdgeCircleComparer : IComparer<Edge>
    {
        Bubble bubble;

        public EdgeCircleComparer(Bubble bubble){
            this.bubble = bubble;
        }

        public int Compare(Edge e0, Edge e1){
            int i0 = e0.b0 == bubble ? 0 : 1;
            int i1 = e1.b0 == bubble ? 0 : 1;
            float a0, a1;
            a0 = Mathf.Atan2 (e0[i0].y - bubble.center.y, e0 [i0].x - bubble.center.x);
            a1 = Mathf.Atan2 (e1[i1].y - bubble.center.y, e1 [i1].x - bubble.center.x);
            if (a0 > a1)
                return -1;
            if (a1 > a0)
                return 1;
            
            i0 = 1 - i0;
            i1 = 1 - i1;
            a0 = Mathf.Atan2 (e0[i0].y - bubble.center.y, e0 [i0].x - bubble.center.x);
            a1 = Mathf.Atan2 (e1[i1].y - bubble.center.y, e1 [i1].x - bubble.center.x);
            if (a0 > a1)
                return -1;
            if (a1 > a0)
                return 1;
            return 0;
        }
    }

    public Foam build(List<BubbleSeed> source, Foam.Physics physics){
        var bubbles = new Bubble[source.Count];
        int len = source.Count;
        for (int i = 0; i < len; i++) {
            bubbles [i] = new Bubble (source [i]);
        }

        float edgeLength = physics.maxGapForCollapse;
        for (int i = 0; i < len - 1; i++) {
            var current = bubbles [i];
            for (int j = i + 1; j < len; j++) {
                var other = bubbles [j];
                Vector2 vec = other.center - current.center;
                float length = vec.magnitude;
                float linGap = length - current.radius - other.radius;
                // Pairs farther apart than maxGapForCollapse get no wall.
                if (linGap > edgeLength)
                    continue;

                vec *= 1f / length;
                // Distance from current's center to the radical line, (d² + r0² − r1²) / 2d. For
                // example, d 10 with radii 6 and 4 gives 6.
                float displ = 0.5f * (length + (current.radius * current.radius - other.radius * other.radius) / length);
                Vector2 center = current.center + vec * displ;

                float radius = Mathf.Lerp (current.radius, other.radius, displ / length);
                // Half-wall length is 0.6 of the interpolated radius, shrinking as the gap grows
                // and growing when the circles overlap. In the example, lerp(6, 4, 0.6) is 4.8,
                // and a zero gap gives 2.88 on each side.
                Vector2 offset = vec.Perpendicular () * radius * -0.6f * (1 - 0.5f * linGap / radius);

                var edge = new Edge (current, other, new Vertex (center - offset), new Vertex (center + offset));
                current.edges.Add (edge);
                other.edges.Add (edge);
            }
        }

        // cut-off extra wall

        float collapseDistanceSq = edgeLength * edgeLength;
        // Sorting once makes edges[i] and edges[i+1] angular neighbours. The later removals and
        // inserts keep that order.
        foreach (var bubble in bubbles) {
            var circleEdgeComparer = new EdgeCircleComparer (bubble);
            bubble.edges.Sort (circleEdgeComparer);
        }

        // Repeats whole passes while any merge happened, capped at five passes with an error
        // logged.
        int recursiveIterations = 0;
        bool restart = true;
        while (restart) {
            if (++recursiveIterations > 5) {
                Debug.LogError("Infinite loop detected in line combiner. Aborting!");
                break;
            }
            restart = false;

            foreach (var current in bubbles) {
                for (int i = 0; i < current.edges.Count; i++) {
                    var e0 = current.edges [i];

                    // remove recursive edges
                    if (e0.v0 == e0.v1) {
                        // Walls whose ends merged into one vertex are dropped; i is decremented so
                        // the shifted wall is checked.
                        current.edges.RemoveAt (i--);
                        continue;
                    }
                    // The modulo wraps around so the last wall pairs with the first.
                    var e1 = current.edges [(i + 1) % current.edges.Count];

                    Vertex v0 = e0 [current, 1];
                    Vertex v1 = e1 [current, 0];
                    if (v0 != v1 && (v0.point - v1.point).sqrMagnitude < collapseDistanceSq) {
                        int totalEdges = v0.edges.Count + v1.edges.Count;

                        // Edge-count weights pull the merged point toward the better-connected
                        // vertex, e.g. 3 and 1 edges give 0.75 and 0.25.
                        float weight0 = (float)v0.edges.Count / totalEdges;
                        float weight1 = (float)v1.edges.Count / totalEdges;

                        v0.point = v0.point * weight0 + v1.point * weight1;
                        // v1's edges are added before Replace so every wall it held stays
                        // registered on v0 after repointing.
                        v0.edges.AddRange (v1.edges);
                        e1 [current, 0].Replace (v0);
                        restart = true;
                    }
                }
            }
        }

        // fill in the gaps

        foreach (var current in bubbles) {
            for (int i = 0; i < current.edges.Count; i++) {
                var e0 = current.edges [i];

                // remove recursive edges
                if (e0.v0 == e0.v1) {
                    current.edges.RemoveAt (i--);
                    continue;
                }
                var e1 = current.edges [(i + 1) % current.edges.Count];

                Vertex v0 = e0 [current, 1];
                Vertex v1 = e1 [current, 0];
                if (v0 == v1)
                    continue;
                
                var dir = (v1.point - v0.point).normalized;
                // When the wall's end dangles and the gap continues nearly straight along it (dot
                // above 0.9), the wall is stretched onto v1 instead of a new wall being added.
                if (e0 [current, 1].edges.Count == 1 && Vector2.Dot (e0.Direction (current), dir) > 0.9f) {
                    v1.edges.Add (e0);
                    e0 [current, 1].Replace (v1);
                    continue;
                }
                if (e1 [current, 0].edges.Count == 1 && Vector2.Dot (e1.Direction (current), dir) > 0.9f) {
                    v0.edges.Add (e1);
                    e1 [current, 0].Replace (v0);
                    continue;
                }
                // Otherwise a wall to the outside bridges the gap. It is inserted after e0, and i
                // is advanced so the loop resumes at the former e1.
                var edge = new Edge (current, null, v0, v1);
                current.edges.Insert (++i, edge);
            }
        }

        // convert to foam

        return ConvertToFoam (bubbles, physics);
    }

    private Foam ConvertToFoam(Bubble[] bubbles, Foam.Physics physics){
        Foam foam = new Foam(physics);
        float pressureInside = physics.pressureInside;
        foreach (var bubble in bubbles) {
            var cell = foam.Factory_Cell ();
            // Bubbles with no walls or with a wall to the outside get factor 1, and enclosed ones
            // 1.14. Pressure also scales with radius^1.5, e.g. radius 4 gives 8.
            float cellPressure = (bubble.edges.Count == 0 || bubble.edges.Exists (e => e.b1 == null)) ? 1f : 1.14f;
            cell.pressure = pressureInside * Mathf.Pow (bubble.radius, 1.5f) * cellPressure * 15f;

            cell.SetColor (bubble.seed.color);
            // Cells are stored on seeds in a first pass so the second pass can find any
            // neighbour's cell.
            bubble.seed.cell = cell;
        }

        foreach (var bubble in bubbles) {
            var cell = bubble.seed.cell;
            // An isolated bubble becomes two vertices at ±radius on x, joined by two opposite
            // edges that form a closed loop against the outside.
            if (bubble.edges.Count == 0) {
                Vector2 offset = Vector2.right * bubble.radius;
                Foam.Vertex vert = foam.Factory_Vertex (bubble.center + offset);
                Foam.Vertex vert1 = foam.Factory_Vertex (bubble.center - offset);
                Foam.Edge edge = new Foam.Edge (vert, vert1, Foam.outside, cell);
                Foam.Edge edge1 = new Foam.Edge (vert1, vert, Foam.outside, cell);
                cell.Add (edge);
                cell.Add (edge1);
                vert.Add (edge);
                vert.Add (edge1);
                vert1.Add (edge1);
                vert1.Add (edge);
                foam.edges.Add (edge);
                foam.edges.Add (edge1);
            }
            
            for (int i = 0; i < bubble.edges.Count; i++) {
                var edge = bubble.edges[i];
                createVertex (foam, edge.v0);
                createVertex (foam, edge.v1);
                // The first bubble to reach a shared wall creates its Foam edge, with b0's cell
                // inside and b1's cell or the outside outside. The other bubble adds the same edge
                // to its cell.
                if (edge._edge == null) {
                    Foam.Cell inner = edge.b0.seed.cell;
                    Foam.Cell outer = edge.b1 != null ? edge.b1.seed.cell : Foam.outside;
                    Foam.Edge res = new Foam.Edge (edge.v0._vert, edge.v1._vert, outer, inner);
                    res.start.Add (res);
                    res.end.Add (res);
                    foam.edges.Add (res);
                    edge._edge = res;
                }
                cell.Add (edge._edge);
            }
        }

        foam.removeHoles ();
        foam.sortVertexEdges ();
        return foam;
    }

    /// <summary>
    /// Memoizes one Foam vertex per private vertex so shared ends stay shared.
    /// </summary>
    static void createVertex(Foam foam, Vertex v){
        if (v._vert == null) {
            v._vert = foam.Factory_Vertex (v.point);
        }
    }

    /// <summary>
    /// Removes seeds whose centers are closer than (1 − maxLinearOverlap) of their summed radii,
    /// keeping the larger seed; on ties the later one goes. For example, radii 5 and 5 give a
    /// threshold of 9. When seed i goes, the loop breaks and i is decremented so the next seed
    /// starts fresh.
    /// </summary>
    public void preconditioner(List<BubbleSeed> list, float maxLinearOverlap = 0.1f){
        // if two particles connect to each other with linear length smaller than [maxLinearOverlap],
        // remove the smaller particle.
        maxLinearOverlap = 1f - maxLinearOverlap;
        for (int i = 0; i < list.Count; i++) {
            var particle = list [i];
            for (int j = i + 1; j < list.Count; j++) {
                var other = list [j];
                float maxSpaceForEdge = maxLinearOverlap * (particle.radius + other.radius);
                if (other.center.DistanceSqTo (particle.center) < maxSpaceForEdge * maxSpaceForEdge) {
                    if (particle.radius < other.radius) {
                        list.RemoveAt (i--);
                        break;
                    } else {
                        list.RemoveAt (j--);
                    }
                }
            }
        }
    }
}
