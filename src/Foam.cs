using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// A 2D foam: cells whose walls are edges shared by two cells (or a cell and the outside). Each
/// edge is a polyline of point masses between two vertices, and each vertex has one point mass.
/// A cell lies on the right of its edges' start to end, so every cell's boundary runs clockwise.
/// update() steps the physics (wall tension against the cells' gas pressure) and the topology
/// changes that keep the foam a foam (neighbour swaps, collapse of tiny cells, fusing of walls).
/// </summary>
[Serializable]
public partial class Foam {
	/// <summary>
	/// The exterior. It is never in cells, has no edges and no area.
	/// </summary>
	public static Cell outside = Cell.CreateOutside();

	/// <summary>
	/// Live cells in draw order.
	/// </summary>
	public List<Cell> cells = new List<Cell>();
	public List<Edge> edges = new List<Edge>();
	public List<Vertex> vertices = new List<Vertex>();

	/// <summary>
	/// The smallest circle around the whole foam, refreshed by update.
	/// </summary>
	[NonSerialized] public SmallestEnclosingCircle sec = new SmallestEnclosingCircle();

	[field: NonSerialized] public event Action<Cell> eventCellCreated;
	[field: NonSerialized] public event Action<Cell, Edge> eventCellCollapse;
	[field: NonSerialized] public event Action<Edge> eventEdgeFlip;
	[field: NonSerialized] public event Action<Edge, Edge> eventEdgeMerge;

	[NonSerialized] Physics physics;
	[NonSerialized] Vector2[] pointsForCircle;

	int nextCellID;
	int nextVertexID;
	uint nextAgeID = 1;
	uint recentStamp;

	public Foam(Physics physics) {
		this.physics = physics ?? new Physics();
	}

	public void SetPhysics(Physics physics) {
		this.physics = physics ?? new Physics();
	}

	public Cell Factory_Cell() {
		var cell = new Cell();
		cell.id = nextCellID++;
		cell.age = nextAgeID++;
		cells.Add(cell);
		return cell;
	}

	public Vertex Factory_Vertex(Vector2 point) {
		var v = new Vertex(nextVertexID++, point);
		vertices.Add(v);
		return v;
	}

	internal uint NextAge() {
		return nextAgeID++;
	}

	//-----------------------------------
	// queries

	/// <summary>
	/// The topmost live cell containing point, or null.
	/// </summary>
	public Cell findCellAt(Vector2 point) {
		for (int i = cells.Count - 1; i >= 0; --i) {
			if (cells[i].isPointInside(point)) {
				return cells[i];
			}
		}
		return null;
	}

	public Cell findCellClosestTo_Fast(Vector2 point) {
		Cell closest = null;
		float best = float.MaxValue;
		for (int i = 0, n = cells.Count; i < n; ++i) {
			float d = (cells[i].calculateCenterApprox() - point).sqrMagnitude;
			if (d < best) {
				best = d;
				closest = cells[i];
			}
		}
		return closest;
	}

	/// <summary>
	/// The edge whose polyline passes nearest to point, if within maxDist. Touch and mouse input
	/// are treated alike.
	/// </summary>
	public Edge findEdgeAt(Vector2 point, float maxDist, bool touchInput) {
		Edge found = null;
		float best = maxDist * maxDist;
		for (int i = 0, n = edges.Count; i < n; ++i) {
			float d = edges[i].distanceSqTo(point);
			if (d <= best) {
				best = d;
				found = edges[i];
			}
		}
		return found;
	}

	/// <summary>
	/// Kicks every point mass within radius away from center; the kick is unitForce scaled by
	/// dropoff at distance / radius. Only velocities change, so it is safe inside event handlers.
	/// </summary>
	public void applyImpulseField(Vector2 center, float radius, float unitForce, AnimationCurve dropoff) {
		if (radius <= 0) {
			return;
		}
		float radiusSq = radius * radius;
		float scale = unitForce * physics.impulseScale;
		foreach (var body in allBodies()) {
			Vector2 d = body.position - center;
			float distSq = d.sqrMagnitude;
			if (distSq >= radiusSq || distSq < 1e-12f) {
				continue;
			}
			float dist = Mathf.Sqrt(distSq);
			float w = dropoff != null ? dropoff.Evaluate(dist / radius) : 1f - dist / radius;
			body.velocity += d * (scale * w / dist);
		}
	}

	/// <summary>
	/// Dents the foam: pushes the point masses near point along force, the nearest the most.
	/// </summary>
	public void squashAlong(Vector2 force, Vector2 point) {
		float radius = Mathf.Max(sec.radius * 0.75f, physics.bodySpacing * 2f);
		float radiusSq = radius * radius;
		foreach (var body in allBodies()) {
			float distSq = (body.position - point).sqrMagnitude;
			if (distSq >= radiusSq) {
				continue;
			}
			float w = 1f - Mathf.Sqrt(distSq) / radius;
			body.velocity += force * (w * physics.impulseScale);
		}
	}

	IEnumerable<Body> allBodies() {
		for (int i = 0, n = vertices.Count; i < n; ++i) {
			yield return vertices[i].body;
		}
		for (int i = 0, n = edges.Count; i < n; ++i) {
			var bodies = edges[i].bodies;
			for (int j = 0, m = bodies.Count; j < m; ++j) {
				yield return bodies[j];
			}
		}
	}

	//-----------------------------------
	// matches

	/// <summary>
	/// "Bubbles the cell up": it becomes the most recently touched cell and draws on top.
	/// </summary>
	public void markRecent(Cell cell) {
		if (cell == null || cell.isOutsideSentinel) {
			return;
		}
		cell.recent = ++recentStamp;
		int index = cells.IndexOf(cell);
		if (index >= 0 && index != cells.Count - 1) {
			cells.RemoveAt(index);
			cells.Add(cell);
		}
	}

	/// <summary>
	/// Calls onMatch for every match group with at least minFresh cells not yet in a match.
	/// With skipMatched, groups are only grown from cells that are not in a match yet.
	/// </summary>
	public void checkForMatches(Action<Match> onMatch, int minFresh, bool skipMatched) {
		var snapshot = cells.ToArray();
		var seen = new HashSet<Cell>();
		for (int i = 0; i < snapshot.Length; ++i) {
			var cell = snapshot[i];
			if (cell.isDead || seen.Contains(cell) || (skipMatched && cell.match != null)) {
				continue;
			}
			Match match = Match.Find(cell);
			if (match == null) {
				continue;
			}
			for (int j = 0; j < match.cells.Count; ++j) {
				seen.Add(match.cells[j]);
			}
			if (match.fresh >= minFresh && onMatch != null) {
				onMatch(match);
			}
		}
	}

	public int countMatchedCells() {
		int n = 0;
		for (int i = 0, count = cells.Count; i < count; ++i) {
			if (cells[i].match != null) {
				n++;
			}
		}
		return n;
	}

	public int countMatchedCells(Cell.Color color) {
		int n = 0;
		for (int i = 0, count = cells.Count; i < count; ++i) {
			if (cells[i].match != null && cells[i].colorMixesTo == color) {
				n++;
			}
		}
		return n;
	}

	//-----------------------------------
	// bookkeeping

	void updateEnclosingCircle() {
		if (sec == null) {
			sec = new SmallestEnclosingCircle();
		}
		int count = 0;
		for (int pass = 0; pass < 2 && count == 0; ++pass) {
			for (int i = 0, n = edges.Count; i < n; ++i) {
				var e = edges[i];
				if (pass == 0 && !e.isOutside) {
					continue;
				}
				ensureCirclePoints(count + e.bodies.Count + 1);
				pointsForCircle[count++] = e.start.point;
				for (int j = 0, m = e.bodies.Count; j < m; ++j) {
					pointsForCircle[count++] = e.bodies[j].position;
				}
			}
		}
		ensureCirclePoints(1);
		sec.calculate(pointsForCircle, count);
	}

	void ensureCirclePoints(int size) {
		if (pointsForCircle == null || pointsForCircle.Length < size) {
			Array.Resize(ref pointsForCircle, Mathf.Max(size, pointsForCircle == null ? 64 : pointsForCircle.Length * 2));
		}
	}

	/// <summary>
	/// After loading, the sentinel read from the stream is a copy: point every edge back at the
	/// static one, and rebuild what was not saved.
	/// </summary>
	[OnDeserialized]
	void onDeserialized(StreamingContext context) {
		for (int i = 0, n = edges.Count; i < n; ++i) {
			var e = edges[i];
			if (e.left != null && e.left.isOutsideSentinel) e.left = outside;
			if (e.right != null && e.right.isOutsideSentinel) e.right = outside;
		}
		for (int i = 0, n = cells.Count; i < n; ++i) {
			var list = cells[i].edges;
			for (int j = 0; j < list.Count; ++j) {
				var e = list[j];
				if (e.left != null && e.left.isOutsideSentinel) e.left = outside;
				if (e.right != null && e.right.isOutsideSentinel) e.right = outside;
			}
		}
		if (physics == null) {
			physics = new Physics();
		}
		sec = new SmallestEnclosingCircle();
		updateEnclosingCircle();
	}
}
