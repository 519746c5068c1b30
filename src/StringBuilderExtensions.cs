using System.Text;

/// <summary>
/// Compares and appends without making strings, so per-frame text work makes no garbage.
/// </summary>
public static class StringBuilderExtensions
{
	/// <summary>
	/// Ordinal, char by char: 0 when equal, otherwise the sign of the first difference; a prefix
	/// sorts first, and null sorts before everything.
	/// </summary>
	public static int CompareTo(this StringBuilder sb, StringBuilder other)
	{
		if (other == null)
			return 1;
		int n = sb.Length < other.Length ? sb.Length : other.Length;
		for (int i = 0; i < n; i++) {
			int d = sb[i] - other[i];
			if (d != 0)
				return d < 0 ? -1 : 1;
		}
		return sb.Length == other.Length ? 0 : (sb.Length < other.Length ? -1 : 1);
	}

	public static int CompareTo(this StringBuilder sb, string other)
	{
		if (other == null)
			return 1;
		int n = sb.Length < other.Length ? sb.Length : other.Length;
		for (int i = 0; i < n; i++) {
			int d = sb[i] - other[i];
			if (d != 0)
				return d < 0 ? -1 : 1;
		}
		return sb.Length == other.Length ? 0 : (sb.Length < other.Length ? -1 : 1);
	}

	/// <summary>
	/// Appends the number in decimal, with a leading minus when negative.
	/// </summary>
	public static StringBuilder Concat(this StringBuilder sb, int value)
	{
		long v = value;
		if (v < 0) {
			sb.Append('-');
			v = -v;
		}
		int start = sb.Length;
		do {
			sb.Append((char)('0' + (int)(v % 10)));
			v /= 10;
		} while (v > 0);
		// the digits went in lowest first: reverse them in place
		for (int i = start, j = sb.Length - 1; i < j; i++, j--) {
			char c = sb[i];
			sb[i] = sb[j];
			sb[j] = c;
		}
		return sb;
	}
}
