using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public partial class Foam {
	/// <summary>
	/// A point mass of the physics.
	/// </summary>
	[Serializable]
	public class Body {
		public Vector2 position;
		public Vector2 velocity;
		[NonSerialized] internal Vector2 force;

		public Body(Vector2 position) {
			this.position = position;
		}
	}

	/// <summary>
	/// A wall between two cells (left and right of start to end), drawn as a polyline from start
	/// through its bodies to end.
	/// </summary>
	[Serializable]
	public class Edge {
		public Vertex start;
		public Vertex end;
		public Cell left;
		public Cell right;
		public List<Body> bodies = new List<Body>();
		internal bool removed;

		public Edge(Vertex start, Vertex end, Cell left, Cell right) {
			this.start = start;
			this.end = end;
			this.left = left;
			this.right = right;
			float length = (end.point - start.point).magnitude;
			int n = Mathf.Max(1, Mathf.RoundToInt(length / Physics.defaultSpacing) - 1);
			for (int i = 0; i < n; ++i) {
				bodies.Add(new Body(Vector2.Lerp(start.point, end.point, (i + 1f) / (n + 1f))));
			}
		}

		/// <summary>
		/// The ends in cell c's clockwise order: 0 is where c's walk enters the edge.
		/// </summary>
		public Vertex this[Cell c, int i] {
			get { return ((c == right) == (i == 0)) ? start : end; }
		}

		public bool isOutside {
			get { return left.isOutsideSentinel || right.isOutsideSentinel; }
		}

		/// <summary>
		/// Between two different live cells.
		/// </summary>
		public bool isInside {
			get { return !isOutside && left != right; }
		}

		public Cell insideCell {
			get { return left.isOutsideSentinel ? right : left; }
		}

		public Cell neighborOf(Cell c) {
			return c == left ? right : left;
		}

		public int countBodies {
			get { return bodies.Count; }
		}

		public float lengthSq {
			get { return (end.point - start.point).sqrMagnitude; }
		}

		/// <summary>
		/// Unit normal of the chord, pointing into c.
		/// </summary>
		public Vector2 perpApprox(Cell c) {
			Vector2 d = end.point - start.point;
			Vector2 n = new Vector2(d.y, -d.x);
			float m = n.magnitude;
			if (m < 1e-9f) {
				return Vector2.zero;
			}
			n *= 1f / m;
			return c == right ? n : -n;
		}

		/// <summary>
		/// The i-th point from v's end: 0 is v, then the bodies, then the far vertex.
		/// </summary>
		public Vector2 getPointByIndex(Vertex v, int i) {
			int n = bodies.Count;
			if (i <= 0) {
				return v == end ? end.point : start.point;
			}
			if (i > n) {
				return v == end ? start.point : end.point;
			}
			return v == end ? bodies[n - i].position : bodies[i - 1].position;
		}

		public Vector2 calculateArcPoint(Cell c, float t) {
			return calculateArcPoint(this[c, 0], t);
		}

		/// <summary>
		/// The point at fraction t of the polyline's length, measured from v's end.
		/// </summary>
		public Vector2 calculateArcPoint(Vertex v, float t) {
			int count = bodies.Count + 2;
			float total = 0;
			for (int i = 1; i < count; ++i) {
				total += (getPointByIndex(v, i) - getPointByIndex(v, i - 1)).magnitude;
			}
			float target = Mathf.Clamp01(t) * total;
			Vector2 prev = getPointByIndex(v, 0);
			for (int i = 1; i < count; ++i) {
				Vector2 next = getPointByIndex(v, i);
				float len = (next - prev).magnitude;
				if (target <= len && len > 0) {
					return Vector2.Lerp(prev, next, target / len);
				}
				target -= len;
				prev = next;
			}
			return prev;
		}

		/// <summary>
		/// Writes start, every step-th body and end: ((countBodies + step - 1) / step) + 2 points.
		/// </summary>
		public void calculateArc(Vector3[] dst, int offset, int step) {
			if (step < 1) {
				step = 1;
			}
			dst[offset++] = start.point;
			for (int j = 0, n = bodies.Count; j < n; j += step) {
				dst[offset++] = bodies[j].position;
			}
			dst[offset] = end.point;
		}

		//-----------------------------------
		// helpers

		internal Vertex other(Vertex v) {
			return v == start ? end : start;
		}

		/// <summary>
		/// Signed shoelace sum (twice the area) of the polyline from start to end.
		/// </summary>
		internal float shoelace() {
			float sum = 0;
			Vector2 prev = start.point;
			for (int j = 0, m = bodies.Count; j <= m; ++j) {
				Vector2 next = j < m ? bodies[j].position : end.point;
				sum += prev.x * next.y - next.x * prev.y;
				prev = next;
			}
			return sum;
		}

		internal float length() {
			float sum = 0;
			Vector2 prev = start.point;
			for (int j = 0, m = bodies.Count; j <= m; ++j) {
				Vector2 next = j < m ? bodies[j].position : end.point;
				sum += (next - prev).magnitude;
				prev = next;
			}
			return sum;
		}

		internal float distanceSqTo(Vector2 p) {
			float best = float.MaxValue;
			Vector2 prev = start.point;
			for (int j = 0, m = bodies.Count; j <= m; ++j) {
				Vector2 next = j < m ? bodies[j].position : end.point;
				Vector2 d = next - prev;
				float lsq = d.sqrMagnitude;
				float t = lsq > 0 ? Mathf.Clamp01(Vector2.Dot(p - prev, d) / lsq) : 0;
				float dist = (prev + d * t - p).sqrMagnitude;
				if (dist < best) {
					best = dist;
				}
				prev = next;
			}
			return best;
		}

		/// <summary>
		/// Walks the other way: ends, sides and bodies swap.
		/// </summary>
		internal void reverse() {
			Vertex v = start;
			start = end;
			end = v;
			Cell c = left;
			left = right;
			right = c;
			bodies.Reverse();
		}

		/// <summary>
		/// Puts count bodies evenly on the straight line between the ends.
		/// </summary>
		internal void straighten(int count) {
			bodies.Clear();
			for (int i = 0; i < count; ++i) {
				bodies.Add(new Body(Vector2.Lerp(start.point, end.point, (i + 1f) / (count + 1f))));
			}
		}

		internal void replaceCell(Cell from, Cell to) {
			if (left == from) left = to;
			if (right == from) right = to;
		}

		internal void replaceVertex(Vertex from, Vertex to) {
			if (start == from) start = to;
			if (end == from) end = to;
		}
	}

	/// <summary>
	/// A corner where edges meet, with its own point mass.
	/// </summary>
	[Serializable]
	public class Vertex {
		internal int id;
		internal bool removed;
		public Body body;
		public List<Edge> edges = new List<Edge>(3);

		public Vertex(int id, Vector2 point) {
			this.id = id;
			body = new Body(point);
		}

		public Vector2 point {
			get { return body.position; }
		}

		public void Add(Edge e) {
			edges.Add(e);
		}

		/// <summary>
		/// Number of different cells (not the outside) around this corner; equal to edges.Count
		/// for an inner corner.
		/// </summary>
		public int countInsideCells {
			get {
				int count = 0;
				for (int i = 0, n = edges.Count; i < n; ++i) {
					var e = edges[i];
					if (!e.left.isOutsideSentinel && !seenBefore(i, e.left)) count++;
					if (e.right != e.left && !e.right.isOutsideSentinel && !seenBefore(i, e.right)) count++;
				}
				return count;
			}
		}

		bool seenBefore(int index, Cell c) {
			for (int i = 0; i < index; ++i) {
				if (edges[i].left == c || edges[i].right == c) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The counter-clockwise angle in radians from prev's direction to next's, in (0, 2π];
		/// edges are sorted counter-clockwise around the vertex.
		/// </summary>
		public float calculateAngle(Edge prev, Edge next) {
			if (prev == next) {
				return 2f * Mathf.PI;
			}
			Vector2 a = prev.getPointByIndex(this, 1) - point;
			Vector2 b = next.getPointByIndex(this, 1) - point;
			float angle = Mathf.Atan2(a.x * b.y - a.y * b.x, a.x * b.x + a.y * b.y);
			if (angle <= 0) {
				angle += 2f * Mathf.PI;
			}
			return angle;
		}

		/// <summary>
		/// Clears sb and writes a signature of this corner's neighbourhood; it changes whenever the
		/// corner's edges or their cells change.
		/// </summary>
		public void getTopology(StringBuilder sb) {
			sb.Length = 0;
			if (removed) {
				sb.Append('x');
			}
			sb.Append(id);
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				sb.Append('|').Append(RuntimeHelpers.GetHashCode(e))
					.Append(':').Append(RuntimeHelpers.GetHashCode(e.left))
					.Append(',').Append(RuntimeHelpers.GetHashCode(e.right));
			}
		}

		internal float angleOf(Edge e) {
			Vector2 d = e.getPointByIndex(this, 1) - point;
			return Mathf.Atan2(d.y, d.x);
		}
	}
}
