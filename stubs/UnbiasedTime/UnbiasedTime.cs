// Stand-in for the UnbiasedTime plug-in: answers the system's UTC time.
using System;

public class UnbiasedTime
{
	public static readonly UnbiasedTime Instance = new UnbiasedTime();

	public DateTime UtcNow { get { return DateTime.UtcNow; } }
}
