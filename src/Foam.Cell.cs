using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Foam {
	/// <summary>
	/// A bubble: a clockwise loop of edges, a colour (with a colour being blended in), and an
	/// amount of gas (pressure) that sets how large it wants to be.
	/// </summary>
	[Serializable]
	public class Cell {
		/// <summary>
		/// Eleven stored values, 0..10 (the render tables are sized by it); the names go into
		/// rich-text tags, so they stay lower case. Aliases share a value.
		/// </summary>
		public enum Color {
			clear = 0,
			red = 1,
			yellow = 2,
			blue = 3,
			orange = 4,
			green = 5,
			purple = 6,
			violet = 6,
			brown = 7,
			white = 8,
			highlight = 8,
			black = 9,
			Rock = 9,
			wild = 10,
			_Trash = 11
		}

		public enum Content {
			None = 0,
			Empty = 0,
			Ticket = 1,
			Deflating = 2
		}

		public List<Edge> edges = new List<Edge>();
		public Color color;
		public Color mixin;
		public float pressure;
		public float pressureDecay;
		public float pressureDelta;

		/// <summary>
		/// Renderer cache (CellWarp), not saved.
		/// </summary>
		[NonSerialized] public CellWarp.Sector[] warps;

		internal int id;
		internal uint age;
		internal uint recent;
		internal bool isOutsideSentinel;
		internal Cell mergedInto;
		internal int stepsAlive;
		[NonSerialized] internal float gasPressure;
		[NonSerialized] internal int floodMark;

		Content _content;
		Match _match;
		bool dead;
		float _area;
		float areaRate;

		internal static Cell CreateOutside() {
			var c = new Cell();
			c.isOutsideSentinel = true;
			c.id = -1;
			return c;
		}

		public static implicit operator bool(Cell c) {
			return !ReferenceEquals(c, null);
		}

		public void Add(Edge e) {
			edges.Add(e);
		}

		public Content content {
			get { return _content; }
			set {
				// A cell that starts to deflate is "refreshed": running pressure animations stop.
				if (value == Content.Deflating && _content != Content.Deflating) {
					age += 0x10000;
				}
				_content = value;
			}
		}

		public Match match {
			get { return _match; }
			internal set { _match = value; }
		}

		public Color colorMixesTo {
			get { return mixColors(color, mixin); }
		}

		public void SetColor(Color c) {
			color = c;
			mixin = c;
		}

		public void stopBlend() {
			SetColor(colorMixesTo);
		}

		public void swapBlendColors() {
			Color tmp = color;
			color = mixin;
			mixin = tmp;
		}

		/// <summary>
		/// Ends deflation. A cell whose colour no longer fits its match leaves the match.
		/// </summary>
		public void stopDeflation() {
			if (_content == Content.Deflating) {
				_content = Content.None;
			}
			pressureDecay = 0;
			if (_match != null) {
				Color mixes = colorMixesTo;
				if (mixes != _match.color && mixes != Color.wild) {
					_match = null;
				}
			}
		}

		public bool isDead {
			get { return dead; }
		}

		public uint ageID {
			get { return age; }
		}

		public bool isScaling {
			get { return _content == Content.Deflating || pressureDelta != 0 || areaRate > 0.002f; }
		}

		public bool hasAnyOutsideEdges {
			get {
				for (int i = 0, n = edges.Count; i < n; ++i) {
					if (edges[i].isOutside) {
						return true;
					}
				}
				return false;
			}
		}

		public float area {
			get { return _area; }
		}

		public void updateArea() {
			float a = calculateArea();
			if (_area > 1e-6f) {
				areaRate = Mathf.Abs(a - _area) / Mathf.Max(a, 1e-6f);
			}
			_area = a;
		}

		internal void markDead(Cell into) {
			dead = true;
			mergedInto = into;
		}

		internal void bumpAge(Foam foam) {
			age = foam.NextAge();
		}

		/// <summary>
		/// The live cell this one was merged into, following the chain; itself if it was not merged.
		/// </summary>
		public Cell findMergedCell() {
			Cell c = this;
			int guard = 0;
			while (c.dead && c.mergedInto != null && guard++ < 10000) {
				c = c.mergedInto;
			}
			return c;
		}

		public Edge findCommonEdge(Cell other) {
			if (other == null) {
				return null;
			}
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				if ((e.left == this && e.right == other) || (e.right == this && e.left == other)) {
					return e;
				}
			}
			return null;
		}

		//-----------------------------------
		// boundary walk

		/// <summary>
		/// Whether edges[index] is walked from start to end in this cell's clockwise loop. An edge
		/// with this cell on both sides appears twice, once each way; continuity decides.
		/// </summary>
		internal bool isForward(int index) {
			var e = edges[index];
			if (e.left != e.right) {
				return e.right == this;
			}
			int n = edges.Count;
			int k = index;
			for (int guard = 0; guard < n; ++guard) {
				k = (k - 1 + n) % n;
				var p = edges[k];
				if (p.left != p.right) {
					break;
				}
			}
			var pe = edges[k];
			Vertex at = (pe.left != pe.right) ? (pe.right == this ? pe.end : pe.start) : pe.end;
			for (int j = (k + 1) % n; j != index; j = (j + 1) % n) {
				var b = edges[j];
				at = (b.start == at) ? b.end : b.start;
			}
			return e.start == at;
		}

		public int countBodies {
			get {
				int n = 0;
				for (int i = 0, count = edges.Count; i < count; ++i) {
					n += 1 + edges[i].bodies.Count;
				}
				return n;
			}
		}

		/// <summary>
		/// Writes the boundary clockwise: per edge its clockwise start vertex then its bodies.
		/// segs[i], if given, gets the number of points of edge i's run. Returns the count.
		/// </summary>
		public int copyClockwisePointsTo(Vector2[] pts, int[] segs = null) {
			int count = 0;
			int max = pts.Length;
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				bool forward = isForward(i);
				int first = count;
				if (count < max) pts[count++] = forward ? e.start.point : e.end.point;
				var bodies = e.bodies;
				int m = bodies.Count;
				for (int j = 0; j < m && count < max; ++j) {
					pts[count++] = bodies[forward ? j : m - 1 - j].position;
				}
				if (segs != null && i < segs.Length) {
					segs[i] = count - first;
				}
			}
			return count;
		}

		/// <summary>
		/// Every step-th boundary point, clockwise, closed by repeating the first; the array is
		/// resized to the exact count.
		/// </summary>
		public void getBoundaryPoints(ref Vector2[] pts, int step) {
			if (step < 1) {
				step = 1;
			}
			int total = countBodies;
			var all = new Vector2[total];
			copyClockwisePointsTo(all);
			int count = total == 0 ? 0 : (total + step - 1) / step + 1;
			if (pts == null || pts.Length != count) {
				Array.Resize(ref pts, count);
			}
			int k = 0;
			for (int i = 0; i < total; i += step) {
				pts[k++] = all[i];
			}
			if (total > 0) {
				pts[k] = all[0];
			}
		}

		/// <summary>
		/// Shoelace area of the clockwise boundary, positive for a proper cell.
		/// </summary>
		public float calculateArea() {
			// shoelace() is the signed sum from start to end; a cell on the right walks it
			// clockwise, which is negative, so the sign is flipped per side.
			float sum = 0;
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				if (e.left == e.right) {
					continue;
				}
				float s = e.shoelace();
				sum += e.right == this ? -s : s;
			}
			return 0.5f * sum;
		}

		public Vector2 calculateCenter() {
			float a = 0, cx = 0, cy = 0;
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				if (e.left == e.right) {
					continue;
				}
				float sign = e.right == this ? -1f : 1f;
				Vector2 prev = e.start.point;
				var bodies = e.bodies;
				for (int j = 0, m = bodies.Count; j <= m; ++j) {
					Vector2 next = j < m ? bodies[j].position : e.end.point;
					float cross = (prev.x * next.y - next.x * prev.y) * sign;
					a += cross;
					cx += (prev.x + next.x) * cross;
					cy += (prev.y + next.y) * cross;
					prev = next;
				}
			}
			if (Mathf.Abs(a) < 1e-9f) {
				return calculateCenterApprox();
			}
			float f = 1f / (3f * a);
			return new Vector2(cx * f, cy * f);
		}

		/// <summary>
		/// The mean of the corner points.
		/// </summary>
		public Vector2 calculateCenterApprox() {
			int n = edges.Count;
			if (n == 0) {
				return Vector2.zero;
			}
			float x = 0, y = 0;
			for (int i = 0; i < n; ++i) {
				Vector2 p = edges[i].start.point;
				x += p.x;
				y += p.y;
			}
			return new Vector2(x / n, y / n);
		}

		public Vector2 calculateVelocity() {
			float x = 0, y = 0;
			int count = 0;
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				Vector2 v = e.start.body.velocity;
				x += v.x;
				y += v.y;
				count++;
				var bodies = e.bodies;
				for (int j = 0, m = bodies.Count; j < m; ++j) {
					v = bodies[j].velocity;
					x += v.x;
					y += v.y;
				}
				count += bodies.Count;
			}
			return count == 0 ? Vector2.zero : new Vector2(x / count, y / count);
		}

		public bool isPointInside(Vector2 p) {
			bool inside = false;
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				if (e.left == e.right) {
					continue;
				}
				Vector2 a = e.start.point;
				var bodies = e.bodies;
				for (int j = 0, m = bodies.Count; j <= m; ++j) {
					Vector2 b = j < m ? bodies[j].position : e.end.point;
					if ((a.y > p.y) != (b.y > p.y)) {
						float x = a.x + (p.y - a.y) * (b.x - a.x) / (b.y - a.y);
						if (p.x < x) {
							inside = !inside;
						}
					}
					a = b;
				}
			}
			return inside;
		}

		/// <summary>
		/// Marks every warp sector as new, so CellWarp starts it afresh.
		/// </summary>
		public void majorChange() {
			if (warps == null) {
				return;
			}
			for (int i = 0; i < warps.Length; ++i) {
				warps[i].px = float.MaxValue;
			}
		}

		//-----------------------------------
		// colours

		/// <summary>
		/// Red-yellow-blue paint: two primaries give their secondary, a colour with itself stays,
		/// clear takes the other, the highlight leaves the other, wild swallows, black (rock) stays
		/// black, every other paint mix is brown; values outside the table are _Trash.
		/// </summary>
		public static Color mixColors(Color a, Color b) {
			if ((int)a < 0 || (int)b < 0 || a >= Color._Trash || b >= Color._Trash) {
				return Color._Trash;
			}
			if (a == b) return a;
			if (a == Color.black || b == Color.black) return Color.black;
			if (a == Color.wild || b == Color.wild) return Color.wild;
			if (a == Color.white) return b;
			if (b == Color.white) return a;
			if (a == Color.clear) return b;
			if (b == Color.clear) return a;
			int pa = paint(a), pb = paint(b);
			switch (pa | pb) {
				case R | Y: return Color.orange;
				case Y | B: return Color.green;
				case R | B: return Color.purple;
			}
			// a primary inside the other's secondary keeps that secondary
			if ((pa & pb) == pa) return b;
			if ((pa & pb) == pb) return a;
			return Color.brown;
		}

		const int R = 1, Y = 2, B = 4;

		static int paint(Color c) {
			switch (c) {
				case Color.red: return R;
				case Color.yellow: return Y;
				case Color.blue: return B;
				case Color.orange: return R | Y;
				case Color.green: return Y | B;
				case Color.purple: return R | B;
				default: return R | Y | B; // brown
			}
		}
	}
}
