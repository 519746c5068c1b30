/// <summary>
/// Marsaglia's xorshift32: cheap numbers where quality matters little. Every read of value or
/// uintValue advances the state, so each read gives a new number. The fixed seed makes runs
/// repeatable.
/// </summary>
public static class FastRandom
{
	static uint state = 2463534242;

	public static uint uintValue
	{
		get {
			uint x = state;
			x ^= x << 13;
			x ^= x >> 17;
			x ^= x << 5;
			state = x;
			return x;
		}
	}

	/// <summary>
	/// In [0, 1): the top 24 bits of the next number.
	/// </summary>
	public static float value
	{
		get { return (uintValue >> 8) * (1f / 16777216f); }
	}
}
