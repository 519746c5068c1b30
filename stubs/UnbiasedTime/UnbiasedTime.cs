// Stand-in for the UnbiasedTime plug-in (clock the player cannot set back): here the system's UTC time.
using System;

public class UnbiasedTime
{
	private static UnbiasedTime instance;

	public static UnbiasedTime Instance
	{
		get
		{
			if (instance == null)
				instance = new UnbiasedTime();
			return instance;
		}
	}

	public DateTime UtcNow { get { return DateTime.UtcNow; } }
}
