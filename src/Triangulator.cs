using System;
using UnityEngine;

/// <summary>
/// Turns one closed polygon into triangles. The build methods take a cell outline split into
/// runs (segs[k] points each, adding up to n; a run goes from its first point to the first point
/// of the next run, the last one back to point 0) and thin each run to within tol of the
/// original while keeping every run's first point, the foam vertices. copyVerticesTo writes the
/// kept points, run appends the ear-clipped triangles over them, in the polygon's own winding.
/// </summary>
public class Triangulator {
	Vector2[] kept = new Vector2[64];
	int keptCount;

	// scratch space, reused between builds
	bool[] keep = new bool[64];
	int[] stack = new int[64];
	int[] prev = new int[64];
	int[] next = new int[64];

	public Triangulator() {
	}

	/// <summary>
	/// The polygon is used as it is, with all n points.
	/// </summary>
	public Triangulator(Vector2[] pts, int n) {
		EnsureKept(n);
		Array.Copy(pts, kept, n);
		keptCount = n;
	}

	public void buildDouglasPeucker(Vector2[] pts, int n, int[] segs, float tol) {
		build(pts, n, segs, tol, false);
	}

	/// <summary>
	/// One pass along each run: from the last kept point, reach as far as every point in between
	/// stays within tol of the chord, then keep the last point that did.
	/// </summary>
	public void buildAdaptive(Vector2[] pts, int n, int[] segs, float tol) {
		build(pts, n, segs, tol, true);
	}

	void build(Vector2[] pts, int n, int[] segs, float tol, bool adaptive) {
		if (keep.Length < n + 1) {
			keep = new bool[n + 1];
		}
		for (int i = 0; i < n; i++) {
			keep[i] = false;
		}

		int start = 0;
		for (int k = 0; start < n; k++) {
			int len = (segs != null && k < segs.Length) ? segs[k] : n - start;
			if (len <= 0 || start + len > n) {
				len = n - start;
			}
			keep[start] = true;
			// the run's last index is start+len, which is point 0 again for the last run
			if (adaptive) {
				simplifyAdaptive(pts, n, start, start + len, tol);
			} else {
				simplifyDouglasPeucker(pts, n, start, start + len, tol);
			}
			start += len;
		}

		EnsureKept(n);
		keptCount = 0;
		for (int i = 0; i < n; i++) {
			if (keep[i]) {
				kept[keptCount++] = pts[i];
			}
		}
	}

	void simplifyDouglasPeucker(Vector2[] pts, int n, int first, int last, float tol) {
		float tolSq = tol * tol;
		int top = 0;
		EnsureStack(2 * (last - first) + 2);
		stack[top++] = first;
		stack[top++] = last;
		while (top > 0) {
			int b = stack[--top];
			int a = stack[--top];
			if (b - a < 2) {
				continue;
			}
			Vector2 pa = pts[a % n];
			Vector2 pb = pts[b % n];
			float maxSq = -1f;
			int farthest = -1;
			for (int i = a + 1; i < b; i++) {
				float dSq = distanceSqToSegment(pts[i], pa, pb);
				if (dSq > maxSq) {
					maxSq = dSq;
					farthest = i;
				}
			}
			if (maxSq > tolSq) {
				keep[farthest] = true;
				stack[top++] = a;
				stack[top++] = farthest;
				stack[top++] = farthest;
				stack[top++] = b;
			}
		}
	}

	void simplifyAdaptive(Vector2[] pts, int n, int first, int last, float tol) {
		float tolSq = tol * tol;
		int anchor = first;
		while (last - anchor >= 2) {
			Vector2 pa = pts[anchor];
			int reach = anchor + 1;
			for (int j = anchor + 2; j <= last; j++) {
				Vector2 pj = pts[j % n];
				bool fits = true;
				for (int i = anchor + 1; i < j; i++) {
					if (distanceSqToSegment(pts[i], pa, pj) > tolSq) {
						fits = false;
						break;
					}
				}
				if (!fits) {
					break;
				}
				reach = j;
			}
			if (reach >= last) {
				break;
			}
			keep[reach] = true;
			anchor = reach;
		}
	}

	static float distanceSqToSegment(Vector2 p, Vector2 a, Vector2 b) {
		Vector2 ab = b - a;
		float lenSq = ab.x * ab.x + ab.y * ab.y;
		float t = lenSq > 0f ? Mathf.Clamp01(((p.x - a.x) * ab.x + (p.y - a.y) * ab.y) / lenSq) : 0f;
		float dx = a.x + ab.x * t - p.x;
		float dy = a.y + ab.y * t - p.y;
		return dx * dx + dy * dy;
	}

	/// <summary>
	/// Writes the kept points from dst[offset] on (z = 0), growing dst if needed; returns the
	/// index after the last one written.
	/// </summary>
	public int copyVerticesTo(ref Vector3[] dst, int offset) {
		int end = offset + keptCount;
		if (dst == null || dst.Length < end) {
			Array.Resize(ref dst, Mathf.NextPowerOfTwo(end));
		}
		for (int i = 0; i < keptCount; i++) {
			dst[offset + i] = kept[i];
		}
		return end;
	}

	public int copyVerticesTo(ref Vector2[] dst, int offset) {
		int end = offset + keptCount;
		if (dst == null || dst.Length < end) {
			Array.Resize(ref dst, Mathf.NextPowerOfTwo(end));
		}
		Array.Copy(kept, 0, dst, offset, keptCount);
		return end;
	}

	/// <summary>
	/// Ear clipping over the kept points. Appends the triangles' indices (offset by baseIndex) to
	/// idx from count on, growing idx by whole growChunks, and returns the new count. A polygon
	/// that has no ear left (it crosses itself) still ends: the next corner is clipped anyway.
	/// </summary>
	public int run(ref int[] idx, int count, int baseIndex, int growChunk) {
		int m = keptCount;
		if (m < 3) {
			return count;
		}

		int needed = count + 3 * (m - 2);
		int length = idx == null ? 0 : idx.Length;
		if (needed > length) {
			int chunk = Mathf.Max(growChunk, 3);
			Array.Resize(ref idx, length + ((needed - length + chunk - 1) / chunk) * chunk);
		}

		if (prev.Length < m) {
			prev = new int[m];
			next = new int[m];
		}
		for (int i = 0; i < m; i++) {
			prev[i] = i == 0 ? m - 1 : i - 1;
			next[i] = i == m - 1 ? 0 : i + 1;
		}

		// the sign of the area tells which turn is convex: negative for clockwise
		float area2 = 0f;
		for (int i = 0, j = m - 1; i < m; j = i++) {
			area2 += kept[j].x * kept[i].y - kept[i].x * kept[j].y;
		}
		float orient = area2 < 0f ? -1f : 1f;

		int remaining = m;
		int cur = 0;
		int failures = 0;
		while (remaining > 3) {
			int a = prev[cur];
			int c = next[cur];
			float turn = cross(kept[a], kept[cur], kept[c]) * orient;
			bool clip;
			bool emit = true;
			if (turn == 0f) {
				// a straight or folded-back corner covers nothing: drop it
				clip = true;
				emit = false;
			} else {
				clip = (turn > 0f && isEar(a, cur, c, orient)) || failures >= remaining;
			}

			if (clip) {
				if (emit) {
					idx[count++] = baseIndex + a;
					idx[count++] = baseIndex + cur;
					idx[count++] = baseIndex + c;
				}
				next[a] = c;
				prev[c] = a;
				remaining--;
				failures = 0;
				cur = c;
			} else {
				failures++;
				cur = c;
			}
		}

		int last = next[cur];
		idx[count++] = baseIndex + prev[cur];
		idx[count++] = baseIndex + cur;
		idx[count++] = baseIndex + last;
		return count;
	}

	bool isEar(int a, int b, int c, float orient) {
		Vector2 pa = kept[a], pb = kept[b], pc = kept[c];
		for (int p = next[c]; p != a; p = next[p]) {
			Vector2 pp = kept[p];
			// a corner on the ear's border blocks it too, unless it only repeats one of its corners
			if (cross(pa, pb, pp) * orient >= 0f && cross(pb, pc, pp) * orient >= 0f && cross(pc, pa, pp) * orient >= 0f
				&& !same(pp, pa) && !same(pp, pb) && !same(pp, pc)) {
				return false;
			}
		}
		return true;
	}

	static bool same(Vector2 a, Vector2 b) {
		return a.x == b.x && a.y == b.y;
	}

	static float cross(Vector2 a, Vector2 b, Vector2 c) {
		return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x);
	}

	void EnsureKept(int n) {
		if (kept.Length < n) {
			kept = new Vector2[Mathf.NextPowerOfTwo(n)];
		}
	}

	void EnsureStack(int n) {
		if (stack.Length < n) {
			stack = new int[Mathf.NextPowerOfTwo(n)];
		}
	}
}
