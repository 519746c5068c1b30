using UnityEngine;

/// <summary>
/// Global, so files with only `using UnityEngine;` reach these too; angles are in radians.
/// </summary>
public static class Vector2Extensions
{
	/// <summary>
	/// The vector turned 90 degrees counter-clockwise: (-y, x).
	/// </summary>
	public static Vector2 Perpendicular(this Vector2 v)
	{
		return new Vector2(-v.y, v.x);
	}

	public static float DistanceSqTo(this Vector2 a, Vector2 b)
	{
		float dx = b.x - a.x, dy = b.y - a.y;
		return dx * dx + dy * dy;
	}

	public static float DistanceTo(this Vector2 a, Vector2 b)
	{
		return Mathf.Sqrt(a.DistanceSqTo(b));
	}

	/// <summary>
	/// Counter-clockwise by radians.
	/// </summary>
	public static Vector2 Rotate(this Vector2 v, float radians)
	{
		float c = Mathf.Cos(radians), s = Mathf.Sin(radians);
		return new Vector2(v.x * c - v.y * s, v.x * s + v.y * c);
	}

	/// <summary>
	/// Turns from toward to by the fraction t (clamped to 0..1) of the angle between them, and
	/// blends the length linearly; t 1 gives to. Zero-length ends fall back to a straight lerp.
	/// </summary>
	public static Vector2 SlerpTo(this Vector2 from, Vector2 to, float t)
	{
		t = Mathf.Clamp01(t);
		float magFrom = from.magnitude, magTo = to.magnitude;
		if (magFrom < 1e-6f || magTo < 1e-6f)
			return Vector2.LerpUnclamped(from, to, t);
		if (t >= 1f)
			return to;
		float angle = Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y);
		return (from / magFrom).Rotate(angle * t) * Mathf.Lerp(magFrom, magTo, t);
	}

	/// <summary>
	/// Signed angle in radians from this to other, positive when other lies clockwise; in -PI..PI.
	/// </summary>
	public static float ClockwiseAngleTo(this Vector2 from, Vector2 other)
	{
		return -Mathf.Atan2(from.x * other.y - from.y * other.x, from.x * other.x + from.y * other.y);
	}
}
