// Stand-in for UnityEngine: Random, a seedable xorshift128 generator (fixed seed at start, so runs repeat).
using System;

namespace UnityEngine
{
	public static class Random
	{
		static uint s0, s1, s2, s3;

		static Random() { InitState(0); }

		public static void InitState(int seed)
		{
			s0 = (uint)seed;
			s1 = s0 * 1812433253u + 1u;
			s2 = s1 * 1812433253u + 1u;
			s3 = s2 * 1812433253u + 1u;
		}

		static uint Next()
		{
			uint t = s0 ^ (s0 << 11);
			s0 = s1; s1 = s2; s2 = s3;
			s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
			return s3;
		}

		// 0..1, both ends included.
		public static float value { get { return (Next() & 0x7FFFFFu) / 8388607f; } }

		public static float Range(float minInclusive, float maxInclusive)
		{
			float t = value;
			return minInclusive + (maxInclusive - minInclusive) * t;
		}

		// min included, max excluded; with max < min the result lies in (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive == maxExclusive) return minInclusive;
			if (minInclusive < maxExclusive) {
				uint span = (uint)((long)maxExclusive - minInclusive);
				return (int)(minInclusive + (long)(Next() % span));
			}
			uint back = (uint)((long)minInclusive - maxExclusive);
			return (int)(minInclusive - (long)(Next() % back));
		}

		public static Vector2 insideUnitCircle {
			get {
				float angle = value * Mathf.PI * 2f;
				float r = (float)Math.Sqrt(value);
				return new Vector2(r * (float)Math.Cos(angle), r * (float)Math.Sin(angle));
			}
		}
	}
}
