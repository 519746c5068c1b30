using System;
using UnityEngine;

public partial class Foam {
	/// <summary>
	/// Settings of the foam physics. The game sets the first five from its inspector; the rest
	/// are the model's own.
	/// </summary>
	[Serializable]
	public class Physics {
		internal const float defaultSpacing = 0.05f;

		/// <summary>
		/// Steps per second of foam time: each update advances 1 / frameRate.
		/// </summary>
		public float frameRate = 60f;
		public float delayInSec = 0f;
		public int maxUpdatesPerFrame = 3;
		/// <summary>
		/// Base amount of gas in a cell.
		/// </summary>
		public float pressureInside = 2f;
		/// <summary>
		/// Largest rim gap between seeds that still makes a wall, and the edge pick radius.
		/// </summary>
		public float maxGapForCollapse = 0.2f;

		/// <summary>
		/// Pull along every wall segment.
		/// </summary>
		public float tension = 4f;
		/// <summary>
		/// A cell pushes with gasConstant * pressure / area.
		/// </summary>
		public float gasConstant = 1f;
		/// <summary>
		/// The air around the foam; with it a cell's size follows its gas whether it is inside
		/// the foam or alone.
		/// </summary>
		public float pressureOutside = 12f;
		/// <summary>
		/// Target distance between the point masses of a wall.
		/// </summary>
		public float bodySpacing = defaultSpacing;
		public int maxBodiesPerEdge = 120;
		public float bodyMass = 0.1f;
		public float vertexMassScale = 1.5f;
		/// <summary>
		/// Velocity damping per second.
		/// </summary>
		public float damping = 10f;
		public int substeps = 2;
		/// <summary>
		/// Largest move of a point mass in one substep.
		/// </summary>
		public float maxStep = 0.012f;
		/// <summary>
		/// Inner walls shorter than this swap neighbours (T1).
		/// </summary>
		public float minEdgeLength = 0.03f;
		/// <summary>
		/// Cells smaller than this collapse (T2).
		/// </summary>
		public float minCellArea = 0.002f;
		/// <summary>
		/// A deflating cell whose gas falls below this fraction of pressureInside collapses.
		/// </summary>
		public float minDeflatingPressure = 0.02f;
		/// <summary>
		/// Steps during which a new cell cannot collapse (unless deflating).
		/// </summary>
		public int newbornSteps = 60;
		/// <summary>
		/// Size of a cell made by MakeCellAt.
		/// </summary>
		public float nucleusRadius = 0.04f;
		/// <summary>
		/// Converts the game's impulse units to velocity.
		/// </summary>
		public float impulseScale = 60f;
	}

	[NonSerialized] Vector2[] samplePoints;
	[NonSerialized] Vector2[] sampleVelocities;
	[NonSerialized] float[] sampleLengths;

	/// <summary>
	/// One physics step of dt seconds: deflation, forces and integration, topology changes,
	/// re-sampling of the walls, then the cached areas and the enclosing circle.
	/// </summary>
	public void update(float dt) {
		if (physics == null) {
			physics = new Physics();
		}
		if (dt <= 0) {
			return;
		}

		for (int i = 0, n = cells.Count; i < n; ++i) {
			var c = cells[i];
			if (c.content == Cell.Content.Deflating) {
				c.pressure *= 1f - Mathf.Clamp01(c.pressureDecay);
			}
		}

		int substeps = Mathf.Max(1, physics.substeps);
		float h = dt / substeps;
		for (int s = 0; s < substeps; ++s) {
			integrate(h);
		}

		updateTopology();

		for (int i = 0, n = edges.Count; i < n; ++i) {
			resample(edges[i]);
		}

		for (int i = 0, n = cells.Count; i < n; ++i) {
			cells[i].updateArea();
		}
		sortVertexEdges();
		updateEnclosingCircle();
	}

	void integrate(float h) {
		float floor = 0.5f * physics.minCellArea;
		for (int i = 0, n = cells.Count; i < n; ++i) {
			var c = cells[i];
			c.gasPressure = physics.gasConstant * c.pressure / Mathf.Max(c.calculateArea(), floor);
		}
		outside.gasPressure = physics.pressureOutside;

		for (int i = 0, n = vertices.Count; i < n; ++i) {
			vertices[i].body.force = Vector2.zero;
		}
		for (int i = 0, n = edges.Count; i < n; ++i) {
			var bodies = edges[i].bodies;
			for (int j = 0, m = bodies.Count; j < m; ++j) {
				bodies[j].force = Vector2.zero;
			}
		}

		float tension = physics.tension;
		for (int i = 0, n = edges.Count; i < n; ++i) {
			var e = edges[i];
			// The right cell pushes the wall to its left, the left cell to its right.
			float dp = 0.5f * (e.right.gasPressure - e.left.gasPressure);
			var bodies = e.bodies;
			Body prev = e.start.body;
			for (int j = 0, m = bodies.Count; j <= m; ++j) {
				Body next = j < m ? bodies[j] : e.end.body;
				Vector2 d = next.position - prev.position;
				float len = d.magnitude;
				Vector2 f = new Vector2(-d.y * dp, d.x * dp);
				if (len > 1e-7f) {
					Vector2 t = d * (tension / len);
					prev.force += t + f;
					next.force += f - t;
				}
				prev = next;
			}
		}

		float keep = 1f / (1f + physics.damping * h);
		float maxStep = physics.maxStep;
		float maxStepSq = maxStep * maxStep;
		float invMass = h / physics.bodyMass;
		float invMassVertex = invMass / Mathf.Max(0.01f, physics.vertexMassScale);
		for (int i = 0, n = vertices.Count; i < n; ++i) {
			move(vertices[i].body, h, invMassVertex, keep, maxStep, maxStepSq);
		}
		for (int i = 0, n = edges.Count; i < n; ++i) {
			var bodies = edges[i].bodies;
			for (int j = 0, m = bodies.Count; j < m; ++j) {
				move(bodies[j], h, invMass, keep, maxStep, maxStepSq);
			}
		}
	}

	static void move(Body b, float h, float invMass, float keep, float maxStep, float maxStepSq) {
		Vector2 v = (b.velocity + b.force * invMass) * keep;
		Vector2 dx = v * h;
		float sq = dx.sqrMagnitude;
		if (sq > maxStepSq) {
			dx *= maxStep / Mathf.Sqrt(sq);
			v = dx * (1f / h);
		}
		if (float.IsNaN(dx.x) || float.IsNaN(dx.y)) {
			b.velocity = Vector2.zero;
			return;
		}
		b.velocity = v;
		b.position += dx;
	}

	/// <summary>
	/// Re-spaces the bodies of e evenly along its polyline when their spacing drifted, adding or
	/// removing bodies so the spacing stays near bodySpacing.
	/// </summary>
	void resample(Edge e) {
		var bodies = e.bodies;
		int n = bodies.Count;
		int count = n + 2;
		if (samplePoints == null || samplePoints.Length < count) {
			int size = Mathf.NextPowerOfTwo(count);
			samplePoints = new Vector2[size];
			sampleVelocities = new Vector2[size];
			sampleLengths = new float[size];
		}
		samplePoints[0] = e.start.point;
		sampleVelocities[0] = e.start.body.velocity;
		for (int j = 0; j < n; ++j) {
			samplePoints[j + 1] = bodies[j].position;
			sampleVelocities[j + 1] = bodies[j].velocity;
		}
		samplePoints[n + 1] = e.end.point;
		sampleVelocities[n + 1] = e.end.body.velocity;

		sampleLengths[0] = 0;
		float minSeg = float.MaxValue, maxSeg = 0;
		for (int j = 1; j < count; ++j) {
			float seg = (samplePoints[j] - samplePoints[j - 1]).magnitude;
			sampleLengths[j] = sampleLengths[j - 1] + seg;
			if (seg < minSeg) minSeg = seg;
			if (seg > maxSeg) maxSeg = seg;
		}
		float total = sampleLengths[count - 1];
		float spacing = total / (n + 1);
		float targetSpacing = physics.bodySpacing;

		int target = n;
		if (n < 1 || spacing > 1.5f * targetSpacing || spacing < 0.6f * targetSpacing) {
			target = Mathf.Clamp(Mathf.RoundToInt(total / targetSpacing) - 1, 1, Mathf.Max(1, physics.maxBodiesPerEdge));
		}
		if (target == n && minSeg > 0.4f * spacing && maxSeg < 2f * spacing) {
			return;
		}

		while (bodies.Count < target) {
			bodies.Add(new Body(Vector2.zero));
		}
		if (bodies.Count > target) {
			bodies.RemoveRange(target, bodies.Count - target);
		}
		int seg0 = 1;
		for (int k = 0; k < target; ++k) {
			float s = total * (k + 1) / (target + 1);
			while (seg0 < count - 1 && sampleLengths[seg0] < s) {
				seg0++;
			}
			float a = sampleLengths[seg0 - 1], b = sampleLengths[seg0];
			float t = b > a ? (s - a) / (b - a) : 0;
			bodies[k].position = Vector2.LerpUnclamped(samplePoints[seg0 - 1], samplePoints[seg0], t);
			bodies[k].velocity = Vector2.LerpUnclamped(sampleVelocities[seg0 - 1], sampleVelocities[seg0], t);
		}
	}
}
