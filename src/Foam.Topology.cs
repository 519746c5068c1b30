using System;
using System.Collections.Generic;
using UnityEngine;

public partial class Foam {
	//-----------------------------------
	// the game's moves

	/// <summary>
	/// Cuts a wall. An inner wall merges its two cells: the survivor (the larger) keeps its
	/// colour and blends in the other's, takes its gas, and is returned; the other dies and links
	/// to it. An outside wall pops its cell and returns Foam.outside (without eventCellCollapse:
	/// the caller raises that itself).
	/// </summary>
	public Cell deleteEdge(Edge e) {
		if (e == null) {
			return null;
		}
		if (e.removed) {
			Cell c = e.left.isOutsideSentinel ? e.right : e.left;
			c = c.findMergedCell();
			return c.isDead ? outside : c;
		}
		if (e.left == e.right) {
			return e.left;
		}
		if (e.isOutside) {
			popCell(e.insideCell);
			return outside;
		}

		Cell a = e.right, b = e.left;
		if (b.area > a.area) {
			a = e.left;
			b = e.right;
		}
		Vertex s = e.start, t = e.end;
		mergeLoops(a, b, e);

		a.stopBlend();
		a.mixin = b.colorMixesTo;
		a.pressure += b.pressure;
		a.pressureDelta = 0;
		if (b.content == Cell.Content.Ticket) {
			a.content = Cell.Content.Ticket;
		}
		a.bumpAge(this);
		cells.Remove(b);
		b.markDead(a);

		cleanupVertex(s, false);
		cleanupVertex(t, false);
		a.updateArea();
		return a;
	}

	void popCell(Cell c) {
		var own = new List<Edge>();
		for (int i = 0; i < c.edges.Count; ++i) {
			if (!own.Contains(c.edges[i])) {
				own.Add(c.edges[i]);
			}
		}
		var touched = new List<Vertex>();
		foreach (var e in own) {
			if (!touched.Contains(e.start)) touched.Add(e.start);
			if (!touched.Contains(e.end)) touched.Add(e.end);
			Cell other = e.neighborOf(c);
			if (other.isOutsideSentinel || other == c) {
				detachEdge(e);
			}
			else {
				e.replaceCell(c, outside);
			}
		}
		cells.Remove(c);
		c.markDead(null);
		foreach (var v in touched) {
			cleanupVertex(v, false);
		}
		updateEnclosingCircle();
	}

	/// <summary>
	/// Grows a new small cell at corner v (the corner opens into a tiny polygon), with the given
	/// gas, colour and content, and raises eventCellCreated. A corner that is no longer in the
	/// foam is replaced by the nearest one; in an empty foam a lone bubble appears at its point.
	/// </summary>
	public Cell MakeCellAt(Vertex v, float pressure, Cell.Color color, Cell.Content content) {
		if (v == null) {
			return null;
		}
		if (v.removed || !vertices.Contains(v)) {
			Vertex near = null;
			float best = float.MaxValue;
			for (int i = 0; i < vertices.Count; ++i) {
				float d = (vertices[i].point - v.point).sqrMagnitude;
				if (d < best) {
					best = d;
					near = vertices[i];
				}
			}
			if (near == null) {
				return makeLoneBubble(v.point, pressure, color, content);
			}
			v = near;
		}
		int k = v.edges.Count;
		if (k < 2) {
			return makeLoneBubble(v.point, pressure, color, content);
		}
		sortEdges(v);

		var around = v.edges.ToArray();
		var wedges = new Cell[k];
		for (int i = 0; i < k; ++i) {
			wedges[i] = wedge(v, i);
		}

		Cell cell = Factory_Cell();
		cell.pressure = pressure;
		cell.SetColor(color);
		cell.content = content;
		cell.recent = ++recentStamp;

		float radius = physics.nucleusRadius;
		var corners = new Vertex[k];
		int index = vertices.IndexOf(v);
		for (int i = 0; i < k; ++i) {
			Vector2 d = around[i].getPointByIndex(v, 1) - v.point;
			float dist = d.magnitude;
			Vector2 p = dist > 1e-6f ? v.point + d * (Mathf.Min(radius, 0.5f * dist) / dist) : v.point;
			var w = new Vertex(nextVertexID++, p);
			w.body.velocity = v.body.velocity;
			corners[i] = w;
			around[i].replaceVertex(v, w);
			w.edges.Add(around[i]);
			vertices.Insert(index + 1 + i, w);
		}
		var rim = new Edge[k];
		for (int i = 0; i < k; ++i) {
			var w0 = corners[i];
			var w1 = corners[(i + 1) % k];
			var f = new Edge(w1, w0, wedges[i], cell);
			rim[i] = f;
			edges.Add(f);
			w0.edges.Add(f);
			w1.edges.Add(f);
			insertBetween(wedges[i], around[i], around[(i + 1) % k], f);
		}
		for (int i = k - 1; i >= 0; --i) {
			cell.edges.Add(rim[i]);
		}
		if (k == 2) {
			// two walls between the same corners: round them apart
			Vector2 center = (corners[0].point + corners[1].point) * 0.5f;
			float r = 0.5f * (corners[1].point - corners[0].point).magnitude;
			bowHalfCircle(rim[0], center, r);
			bowHalfCircle(rim[1], center, r);
		}
		v.edges.Clear();
		removeVertex(v);
		for (int i = 0; i < k; ++i) {
			sortEdges(corners[i]);
		}
		cell.updateArea();
		if (eventCellCreated != null) {
			eventCellCreated(cell);
		}
		return cell;
	}

	Cell makeLoneBubble(Vector2 center, float pressure, Cell.Color color, Cell.Content content) {
		Cell cell = Factory_Cell();
		cell.pressure = pressure;
		cell.SetColor(color);
		cell.content = content;
		cell.recent = ++recentStamp;

		float r = Mathf.Max(physics.nucleusRadius, physics.bodySpacing);
		var v0 = Factory_Vertex(center + new Vector2(r, 0));
		var v1 = Factory_Vertex(center - new Vector2(r, 0));
		var e0 = new Edge(v0, v1, outside, cell);
		var e1 = new Edge(v1, v0, outside, cell);
		bowHalfCircle(e0, center, r);
		bowHalfCircle(e1, center, r);
		cell.Add(e0);
		cell.Add(e1);
		v0.Add(e0);
		v0.Add(e1);
		v1.Add(e0);
		v1.Add(e1);
		edges.Add(e0);
		edges.Add(e1);
		sortEdges(v0);
		sortEdges(v1);
		cell.updateArea();
		updateEnclosingCircle();
		if (eventCellCreated != null) {
			eventCellCreated(cell);
		}
		return cell;
	}

	/// <summary>
	/// Lays e's bodies on the half circle that its right-hand cell walks clockwise.
	/// </summary>
	void bowHalfCircle(Edge e, Vector2 center, float r) {
		Vector2 d = e.start.point - center;
		float a0 = Mathf.Atan2(d.y, d.x);
		int n = Mathf.Max(1, Mathf.RoundToInt(Mathf.PI * r / physics.bodySpacing) - 1);
		float sign = e.right.isOutsideSentinel ? 1f : -1f;
		e.bodies.Clear();
		for (int i = 0; i < n; ++i) {
			float a = a0 + sign * Mathf.PI * (i + 1f) / (n + 1f);
			e.bodies.Add(new Body(center + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * r));
		}
	}

	//-----------------------------------
	// after generation

	/// <summary>
	/// Closes the gaps the generator left inside the foam: each loop of outside walls that is not
	/// an outer boundary is a hole, and it is shrunk to a corner. Lone bubbles built as two flat
	/// walls are rounded.
	/// </summary>
	public void removeHoles() {
		foreach (var cell in cells) {
			if (cell.edges.Count == 2 && Mathf.Abs(cell.calculateArea()) < 1e-6f) {
				var e0 = cell.edges[0];
				var e1 = cell.edges[1];
				if (e0.other(e0.start) == e1.start || e0.other(e0.start) == e1.end) {
					Vector2 center = (e0.start.point + e0.end.point) * 0.5f;
					float r = 0.5f * (e0.end.point - e0.start.point).magnitude;
					if (r > 1e-5f) {
						if (e0.isOutside) bowHalfCircle(e0, center, r);
						if (e1.isOutside) bowHalfCircle(e1, center, r);
					}
				}
			}
		}
		for (int i = edges.Count - 1; i >= 0; --i) {
			var e = edges[i];
			if (e.left.isOutsideSentinel && e.right.isOutsideSentinel) {
				detachEdge(e);
				cleanupVertex(e.start, false);
				cleanupVertex(e.end, false);
			}
		}
		// two outer walls lying on each other become one wall between their cells
		foreach (var v in vertices.ToArray()) {
			for (int i = 0; i < v.edges.Count; ++i) {
				for (int j = i + 1; j < v.edges.Count; ++j) {
					Edge keep = v.edges[i], drop = v.edges[j];
					if (!keep.isOutside || !drop.isOutside || keep.other(v) != drop.other(v) || keep.insideCell == drop.insideCell) {
						continue;
					}
					float lens = (keep.start == drop.start ? keep.shoelace() - drop.shoelace() : keep.shoelace() + drop.shoelace());
					if (Mathf.Abs(lens) > 1e-4f) {
						continue;
					}
					Cell other = drop.insideCell;
					keep.replaceCell(outside, other);
					other.edges[other.edges.IndexOf(drop)] = keep;
					drop.removed = true;
					edges.Remove(drop);
					drop.start.edges.Remove(drop);
					drop.end.edges.Remove(drop);
					j = v.edges.Count;
				}
			}
		}
		sortVertexEdges();

		var visited = new HashSet<Edge>();
		var snapshot = edges.ToArray();
		foreach (var first in snapshot) {
			if (first.removed || !first.isOutside || visited.Contains(first)) {
				continue;
			}
			var loop = new List<Edge>();
			float signedArea = 0;
			Edge e = first;
			Cell inside = e.insideCell;
			Vertex at = e[inside, 1];
			bool closed = false;
			for (int guard = 0; guard <= edges.Count; ++guard) {
				visited.Add(e);
				loop.Add(e);
				Vertex to = e.other(at);
				signedArea += (at == e.start) ? e.shoelace() : -e.shoelace();
				int k = to.edges.Count;
				int idx = to.edges.IndexOf(e);
				Edge next = to.edges[(idx + 1) % k];
				at = to;
				e = next;
				if (e == first) {
					closed = true;
					break;
				}
				if (!e.isOutside) {
					break;
				}
			}
			if (closed && signedArea < -1e-5f) {
				var hole = new Cell();
				hole.id = nextCellID++;
				foreach (var h in loop) {
					h.replaceCell(outside, hole);
					hole.edges.Add(h);
				}
				if (!collapseCell(hole, false)) {
					foreach (var h in loop) {
						h.replaceCell(hole, outside);
					}
				}
			}
		}

		foreach (var cell in cells) {
			cell.updateArea();
		}
		foreach (var v in vertices.ToArray()) {
			if (!v.removed && v.edges.Count != 3) {
				cleanupVertex(v, true);
			}
		}
		sortVertexEdges();
		updateEnclosingCircle();
	}

	/// <summary>
	/// Sorts every corner's edges counter-clockwise by the direction they leave it.
	/// </summary>
	public void sortVertexEdges() {
		for (int i = 0, n = vertices.Count; i < n; ++i) {
			sortEdges(vertices[i]);
		}
	}

	void sortEdges(Vertex v) {
		var list = v.edges;
		int n = list.Count;
		if (n < 3) {
			return;
		}
		// insertion sort: usually three edges, usually already in order
		for (int i = 1; i < n; ++i) {
			var e = list[i];
			float a = v.angleOf(e);
			int j = i - 1;
			while (j >= 0 && v.angleOf(list[j]) > a) {
				list[j + 1] = list[j];
				j--;
			}
			list[j + 1] = e;
		}
	}

	//-----------------------------------
	// topology changes of the physics

	void updateTopology() {
		float minArea = physics.minCellArea;
		float minGas = physics.minDeflatingPressure * physics.pressureInside;
		var snapshot = cells.ToArray();
		foreach (var c in snapshot) {
			if (c.isDead) {
				continue;
			}
			c.stepsAlive++;
			bool deflating = c.content == Cell.Content.Deflating;
			bool tiny = c.area < minArea && (deflating || c.stepsAlive > physics.newbornSteps);
			if (tiny || (deflating && c.pressure < minGas)) {
				collapseCell(c, true);
			}
		}

		float minLengthSq = physics.minEdgeLength * physics.minEdgeLength;
		var edgeSnapshot = edges.ToArray();
		foreach (var e in edgeSnapshot) {
			if (e.removed || e.lengthSq >= minLengthSq) {
				continue;
			}
			if (e.left == e.right) {
				contractBridge(e);
			}
			else {
				tryFlip(e);
			}
		}

		var vertexSnapshot = vertices.ToArray();
		foreach (var v in vertexSnapshot) {
			if (!v.removed && (v.edges.Count <= 2 || v.edges.Count >= 4)) {
				cleanupVertex(v, true);
			}
		}
	}

	/// <summary>
	/// T2: shrinks cell c to a single corner and removes it; raises eventCellCollapse with the
	/// longest outside wall it had (or null). The dead cell keeps its walls for the handlers.
	/// </summary>
	bool collapseCell(Cell c, bool raise) {
		var own = new List<Edge>();
		var corners = new List<Vertex>();
		for (int i = 0; i < c.edges.Count; ++i) {
			var e = c.edges[i];
			if (!own.Contains(e)) own.Add(e);
			if (!corners.Contains(e.start)) corners.Add(e.start);
			if (!corners.Contains(e.end)) corners.Add(e.end);
		}
		// another wall joining two corners would become a loop: then the cell is absorbed by a
		// neighbour instead
		foreach (var u in corners) {
			foreach (var x in u.edges) {
				if (!own.Contains(x) && corners.Contains(x.other(u))) {
					return absorbCell(c, own, raise);
				}
			}
		}

		Vector2 center = c.calculateCenter();
		Edge broken = null;
		float longest = -1;
		foreach (var e in own) {
			if (e.isOutside && e.lengthSq > longest) {
				longest = e.lengthSq;
				broken = e;
			}
		}
		foreach (var e in own) {
			detachEdge(e, c);
		}

		var w = new Vertex(nextVertexID++, center);
		int index = int.MaxValue;
		Vector2 velocity = Vector2.zero;
		foreach (var u in corners) {
			int i = vertices.IndexOf(u);
			if (i >= 0 && i < index) index = i;
			velocity += u.body.velocity;
			foreach (var x in u.edges) {
				x.replaceVertex(u, w);
				w.edges.Add(x);
			}
			u.edges.Clear();
			removeVertex(u);
		}
		if (corners.Count > 0) {
			w.body.velocity = velocity * (1f / corners.Count);
		}
		if (w.edges.Count > 0) {
			vertices.Insert(Mathf.Min(index, vertices.Count), w);
			sortEdges(w);
		}
		cells.Remove(c);
		c.markDead(null);
		if (w.edges.Count > 0) {
			cleanupVertex(w, true);
		}
		if (raise && eventCellCollapse != null) {
			eventCellCollapse(c, broken);
		}
		return true;
	}

	/// <summary>
	/// Removes c by handing its area to its largest neighbour across one wall (no colour change);
	/// raises eventCellCollapse(c, null).
	/// </summary>
	bool absorbCell(Cell c, List<Edge> own, bool raise) {
		Edge wall = null;
		float best = float.MinValue;
		foreach (var e in own) {
			Cell other = e.neighborOf(c);
			if (other == c || other.isOutsideSentinel || other.isDead) {
				continue;
			}
			if (other.area > best) {
				best = other.area;
				wall = e;
			}
		}
		if (wall == null) {
			return false;
		}
		// the handlers get the dead cell while its walls still describe it
		cells.Remove(c);
		c.markDead(null);
		if (raise && eventCellCollapse != null) {
			eventCellCollapse(c, null);
		}
		Cell a = wall.neighborOf(c);
		mergeLoops(a, c, wall);
		a.pressure += c.pressure;
		cleanupVertex(wall.start, true);
		cleanupVertex(wall.end, true);
		a.updateArea();
		return true;
	}

	/// <summary>
	/// Joins b's loop into a's across the wall e between them and takes e out.
	/// </summary>
	void mergeLoops(Cell a, Cell b, Edge e) {
		int ia = a.edges.IndexOf(e);
		int ib = b.edges.IndexOf(e);
		var merged = new List<Edge>(a.edges.Count + b.edges.Count);
		for (int i = 0; i < ia; ++i) merged.Add(a.edges[i]);
		for (int i = ib + 1; i < b.edges.Count; ++i) merged.Add(b.edges[i]);
		for (int i = 0; i < ib; ++i) merged.Add(b.edges[i]);
		for (int i = ia + 1; i < a.edges.Count; ++i) merged.Add(a.edges[i]);
		for (int i = 0; i < b.edges.Count; ++i) {
			b.edges[i].replaceCell(b, a);
		}
		a.edges = merged;
		e.removed = true;
		edges.Remove(e);
		e.start.edges.Remove(e);
		e.end.edges.Remove(e);
	}

	/// <summary>
	/// T1: a short wall between two triple corners is turned, so the two cells at its ends
	/// become neighbours and the two beside it part. Raises eventEdgeFlip with the turned wall.
	/// </summary>
	bool tryFlip(Edge e) {
		Cell r = e.right, l = e.left;
		Vertex s = e.start, t = e.end;
		if (r == l || s == t || s.edges.Count != 3 || t.edges.Count != 3) {
			return false;
		}
		Cell c = thirdCell(s, r, l);
		Cell d = thirdCell(t, r, l);
		if (c == null || d == null || c == d || c == r || c == l || d == r || d == l) {
			return false;
		}
		if ((!r.isOutsideSentinel && r.edges.Count < 3) || (!l.isOutsideSentinel && l.edges.Count < 3)) {
			return false;
		}
		foreach (var x in s.edges) {
			if (x != e && x.other(s) == t) {
				return false;
			}
		}
		if (!consistentAt(s) || !consistentAt(t)) {
			return false;
		}

		// the turned wall runs across the old one, with r's side moving out toward r
		Vector2 along = t.point - s.point;
		Vector2 towardR = new Vector2(along.y, -along.x);
		Vertex v = contractEdge(e);
		int k = v.edges.Count;
		int run = -1;
		for (int i = 0; i < k; ++i) {
			Cell inner = wedge(v, i);
			if (inner != r && inner != l) {
				continue;
			}
			Cell p = wedge(v, (i - 1 + k) % k), q = wedge(v, (i + 1) % k);
			if ((p == c && q == d) || (p == d && q == c)) {
				run = i;
				break;
			}
		}
		Vector2 dir = wedge(v, run < 0 ? 0 : run) == r ? towardR : -towardR;
		if (run < 0 || !splitVertex(v, run, physics.minEdgeLength * 1.5f, e, dir)) {
			// the corner stays a four-way one; a later pass may split it
			return false;
		}
		if (eventEdgeFlip != null) {
			eventEdgeFlip(e);
		}
		return true;
	}

	/// <summary>
	/// A wall with one cell on both sides has only tension, so it shrinks; once short it is
	/// taken out and the corner it leaves is split into proper triple corners.
	/// </summary>
	void contractBridge(Edge e) {
		Vertex s = e.start, t = e.end;
		if (s == t) {
			return;
		}
		foreach (var x in s.edges) {
			if (x != e && x.other(s) == t) {
				return;
			}
		}
		Vertex v = contractEdge(e);
		cleanupVertex(v, true);
	}

	Cell thirdCell(Vertex v, Cell r, Cell l) {
		bool seenR = false, seenL = false;
		Cell third = null;
		for (int i = 0; i < 3; ++i) {
			Cell w = wedge(v, i);
			if (w == r && !seenR) seenR = true;
			else if (w == l && !seenL) seenL = true;
			else if (third == null) third = w;
			else return null;
		}
		return (seenR && seenL) ? third : null;
	}

	/// <summary>
	/// Removes e and joins its ends at their midpoint; returns the joined corner.
	/// </summary>
	Vertex contractEdge(Edge e) {
		Vertex s = e.start, t = e.end;
		Vector2 mid = (s.point + t.point) * 0.5f;
		Vector2 velocity = (s.body.velocity + t.body.velocity) * 0.5f;
		detachEdge(e);
		s.body.position = mid;
		s.body.velocity = velocity;
		foreach (var x in t.edges) {
			x.replaceVertex(t, s);
			s.edges.Add(x);
		}
		t.edges.Clear();
		removeVertex(t);
		sortEdges(s);
		return s;
	}

	/// <summary>
	/// Moves edges i and i+1 (counter-clockwise) of v to a new corner joined to v by a short wall
	/// (reuse, if given, becomes that wall).
	/// </summary>
	bool splitVertex(Vertex v, int i, float length, Edge reuse, Vector2 direction = default(Vector2)) {
		int k = v.edges.Count;
		if (k < 4) {
			return false;
		}
		Edge a = v.edges[i];
		Edge b = v.edges[(i + 1) % k];
		Edge before = v.edges[(i - 1 + k) % k];
		Edge after = v.edges[(i + 2) % k];
		Cell p = wedge(v, (i - 1 + k) % k);
		Cell q = wedge(v, (i + 1) % k);
		if (p == q || !hasPair(p, before, a) || !hasPair(q, b, after)) {
			return false;
		}

		Vector2 da = a.getPointByIndex(v, 1) - v.point;
		Vector2 db = b.getPointByIndex(v, 1) - v.point;
		Vector2 dir = direction.sqrMagnitude > 1e-12f ? direction : da.normalized + db.normalized;
		if (dir.sqrMagnitude < 1e-8f) {
			dir = new Vector2(-da.y, da.x);
		}
		dir = dir.normalized;
		Vector2 p0 = v.point;
		v.body.position = p0 - dir * (0.5f * length);
		var w = new Vertex(nextVertexID++, p0 + dir * (0.5f * length));
		w.body.velocity = v.body.velocity;
		vertices.Insert(vertices.IndexOf(v) + 1, w);

		a.replaceVertex(v, w);
		b.replaceVertex(v, w);
		v.edges.Remove(a);
		v.edges.Remove(b);
		w.edges.Add(a);
		w.edges.Add(b);

		Edge g = reuse;
		if (g == null) {
			g = new Edge(v, w, q, p);
		}
		else {
			g.start = v;
			g.end = w;
			g.left = q;
			g.right = p;
			g.straighten(1);
		}
		g.removed = false;
		edges.Add(g);
		v.edges.Add(g);
		w.edges.Add(g);
		insertBetween(p, before, a, g);
		insertBetween(q, b, after, g);
		sortEdges(v);
		sortEdges(w);
		return true;
	}

	/// <summary>
	/// Tidies a corner after a change: drops it when bare, removes a dangling wall, fuses the two
	/// walls of a two-way corner, and (if allowed) splits corners of four or more walls.
	/// </summary>
	void cleanupVertex(Vertex v, bool allowSplit) {
		for (int guard = 0; guard < 64; ++guard) {
			if (v.removed) {
				return;
			}
			int k = v.edges.Count;
			if (k == 0) {
				removeVertex(v);
				return;
			}
			if (k == 1) {
				Edge e = v.edges[0];
				Vertex o = e.other(v);
				detachEdge(e);
				removeVertex(v);
				v = o;
				continue;
			}
			if (k == 2) {
				fuseAt(v);
				return;
			}
			if (k >= 4 && allowSplit && splitBest(v)) {
				continue;
			}
			return;
		}
	}

	bool splitBest(Vertex v) {
		sortEdges(v);
		if (!consistentAt(v)) {
			return false;
		}
		int k = v.edges.Count;
		var wedges = new Cell[k];
		for (int i = 0; i < k; ++i) {
			wedges[i] = wedge(v, i);
		}
		// any run whose two sides differ gives a valid split; the narrowest corner of a cell
		// that meets this corner only once is pulled out first
		int best = -1;
		float bestScore = float.MaxValue;
		for (int i = 0; i < k; ++i) {
			Cell inner = wedges[i], p = wedges[(i - 1 + k) % k], q = wedges[(i + 1) % k];
			if (p == q) {
				continue;
			}
			int seen = 0;
			for (int j = 0; j < k; ++j) {
				if (wedges[j] == inner) seen++;
			}
			float score = v.calculateAngle(v.edges[i], v.edges[(i + 1) % k]);
			if (seen != 1 || inner == p || inner == q) {
				score += 10f;
			}
			if (score < bestScore) {
				bestScore = score;
				best = i;
			}
		}
		return best >= 0 && splitVertex(v, best, physics.minEdgeLength * 1.5f, null);
	}

	/// <summary>
	/// Fuses the two walls of a two-way corner into one (raising eventEdgeMerge), unless they
	/// close a two-sided cell or separate different cells.
	/// </summary>
	bool fuseAt(Vertex v) {
		Edge a = v.edges[0], b = v.edges[1];
		if (a == b || a.other(v) == b.other(v)) {
			return false;
		}
		bool same = (a.left == b.left && a.right == b.right) || (a.left == b.right && a.right == b.left);
		if (!same) {
			return false;
		}
		if (a.end != v) a.reverse();
		if (b.start != v) b.reverse();
		if (a.right != b.right) {
			return false;
		}
		a.bodies.Add(v.body);
		a.bodies.AddRange(b.bodies);
		a.end = b.end;
		var far = b.end.edges;
		int idx = far.IndexOf(b);
		if (idx >= 0) far[idx] = a;
		removeFromCell(a.left, b);
		removeFromCell(a.right, b);
		b.removed = true;
		edges.Remove(b);
		v.edges.Clear();
		removeVertex(v);
		if (eventEdgeMerge != null) {
			eventEdgeMerge(a, b);
		}
		return true;
	}

	//-----------------------------------
	// small helpers

	/// <summary>
	/// The cell in the counter-clockwise wedge from v.edges[i] to the next edge.
	/// </summary>
	static Cell wedge(Vertex v, int i) {
		Edge e = v.edges[i];
		return e.start == v ? e.left : e.right;
	}

	/// <summary>
	/// Whether the wedges agree from both sides, i.e. the sorted order matches the cells' loops.
	/// </summary>
	static bool consistentAt(Vertex v) {
		int k = v.edges.Count;
		for (int i = 0; i < k; ++i) {
			Edge e = v.edges[i], f = v.edges[(i + 1) % k];
			Cell ccw = e.start == v ? e.left : e.right;
			Cell cw = f.start == v ? f.right : f.left;
			if (ccw != cw) {
				return false;
			}
		}
		return true;
	}

	static bool hasPair(Cell c, Edge first, Edge second) {
		if (c.isOutsideSentinel) {
			return true;
		}
		var list = c.edges;
		for (int i = 0, n = list.Count; i < n; ++i) {
			if (list[i] == first && list[(i + 1) % n] == second) {
				return true;
			}
		}
		return false;
	}

	static void insertBetween(Cell c, Edge first, Edge second, Edge inserted) {
		if (c.isOutsideSentinel) {
			return;
		}
		var list = c.edges;
		for (int i = 0, n = list.Count; i < n; ++i) {
			if (list[i] == first && list[(i + 1) % n] == second) {
				list.Insert(i + 1, inserted);
				return;
			}
		}
		list.Add(inserted);
	}

	static void removeFromCell(Cell c, Edge e) {
		if (c.isOutsideSentinel) {
			return;
		}
		c.edges.RemoveAll(x => x == e);
	}

	/// <summary>
	/// Takes e out of the foam, its corners and its cells' loops (but not out of keep's loop).
	/// </summary>
	void detachEdge(Edge e, Cell keep = null) {
		e.removed = true;
		edges.Remove(e);
		e.start.edges.Remove(e);
		e.end.edges.Remove(e);
		if (e.left != keep) removeFromCell(e.left, e);
		if (e.right != keep) removeFromCell(e.right, e);
	}

	void removeVertex(Vertex v) {
		v.removed = true;
		vertices.Remove(v);
	}
}
