// Stand-in for UnityEngine: Random over .NET's seeded generator (seed 0 at start, so runs repeat).
namespace UnityEngine
{
	public static class Random
	{
		static System.Random s_Generator = new System.Random(0);

		public static void InitState(int seed) { s_Generator = new System.Random(seed); }

		// 0..1, both ends included.
		public static float value { get { return s_Generator.Next(0x800000) / 8388607f; } }

		public static float Range(float minInclusive, float maxInclusive)
		{
			return minInclusive + (maxInclusive - minInclusive) * value;
		}

		// min included, max excluded; with max < min the result lies in (max, min].
		public static int Range(int minInclusive, int maxExclusive)
		{
			if (minInclusive <= maxExclusive) return minInclusive == maxExclusive ? minInclusive : s_Generator.Next(minInclusive, maxExclusive);
			return minInclusive - s_Generator.Next(minInclusive - maxExclusive);
		}

		public static Vector2 insideUnitCircle {
			get {
				float angle = value * Mathf.PI * 2f;
				float r = Mathf.Sqrt(value);
				return new Vector2(r * Mathf.Cos(angle), r * Mathf.Sin(angle));
			}
		}
	}
}
