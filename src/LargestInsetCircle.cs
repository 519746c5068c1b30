using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The pole of inaccessibility of a polygon (polylabel): the inside point farthest from the
/// outline, found to within tol by splitting square cells, best bound first. center is that
/// point, radius its distance to the outline.
/// </summary>
public class LargestInsetCircle
{
	public Vector2 center;
	public float radius;

	Vector2[] pts;
	int n;

	struct Cell
	{
		public Vector2 c;
		public float h;		// half the cell size
		public float d;		// signed distance from c to the outline, positive inside
		public float max;	// the most any point of the cell can reach

		public Cell(Vector2 c, float h, float d)
		{
			this.c = c;
			this.h = h;
			this.d = d;
			max = d + h * 1.41421356f;
		}
	}

	public void calculate(Vector2[] pts, int n, float tol)
	{
		this.pts = pts;
		this.n = n;
		if (n == 0) {
			center = Vector2.zero;
			radius = 0f;
			return;
		}

		Vector2 min = pts[0], max = pts[0];
		for (int i = 1; i < n; i++) {
			min = Vector2.Min(min, pts[i]);
			max = Vector2.Max(max, pts[i]);
		}
		float size = Mathf.Min(max.x - min.x, max.y - min.y);
		if (size <= 0f) {
			center = min;
			radius = 0f;
			return;
		}

		float h = size * 0.5f;
		var queue = new PriorityQueue<Cell, float>();
		for (float x = min.x; x < max.x; x += size)
			for (float y = min.y; y < max.y; y += size)
				push(queue, new Vector2(x + h, y + h), h);

		Cell best = makeCell(centroid(), 0f);
		Cell boxCenter = makeCell(0.5f * (min + max), 0f);
		if (boxCenter.d > best.d)
			best = boxCenter;

		while (queue.Count > 0) {
			Cell cell = queue.Dequeue();
			if (cell.d > best.d)
				best = cell;
			if (cell.max - best.d <= tol)
				continue;
			float hh = cell.h * 0.5f;
			push(queue, cell.c + new Vector2(-hh, -hh), hh);
			push(queue, cell.c + new Vector2(hh, -hh), hh);
			push(queue, cell.c + new Vector2(-hh, hh), hh);
			push(queue, cell.c + new Vector2(hh, hh), hh);
		}

		center = best.c;
		radius = best.d;
	}

	void push(PriorityQueue<Cell, float> queue, Vector2 c, float h)
	{
		Cell cell = makeCell(c, h);
		queue.Enqueue(cell, -cell.max);
	}

	Cell makeCell(Vector2 c, float h)
	{
		return new Cell(c, h, signedDistance(c));
	}

	float signedDistance(Vector2 p)
	{
		bool inside = false;
		float minSq = float.MaxValue;
		for (int i = 0, j = n - 1; i < n; j = i++) {
			Vector2 a = pts[i], b = pts[j];
			if ((a.y > p.y) != (b.y > p.y) && p.x < (b.x - a.x) * (p.y - a.y) / (b.y - a.y) + a.x)
				inside = !inside;
			Vector2 ab = b - a;
			float lenSq = ab.sqrMagnitude;
			float t = lenSq > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / lenSq) : 0f;
			float dSq = (a + ab * t - p).sqrMagnitude;
			if (dSq < minSq)
				minSq = dSq;
		}
		float d = Mathf.Sqrt(minSq);
		return inside ? d : -d;
	}

	Vector2 centroid()
	{
		float area = 0f;
		Vector2 c = Vector2.zero;
		for (int i = 0, j = n - 1; i < n; j = i++) {
			Vector2 a = pts[i], b = pts[j];
			float f = a.x * b.y - b.x * a.y;
			c += (a + b) * f;
			area += f * 3f;
		}
		if (area == 0f)
			return pts[0];
		return c / area;
	}
}
