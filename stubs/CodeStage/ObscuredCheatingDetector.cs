// Stand-in for CodeStage Anti-Cheat Toolkit ObscuredCheatingDetector: never fires on its own; FireDetection() fires it on demand.
using System;

namespace CodeStage.AntiCheat.Detectors
{
	public static class ObscuredCheatingDetector
	{
		private static Action detectionCallback;

		public static void StartDetection(Action callback)
		{
			detectionCallback = callback;
		}

		// Reports a cheat as the real detector would: the callback runs once and detection stops.
		public static void FireDetection()
		{
			Action callback = detectionCallback;
			detectionCallback = null;
			if (callback != null)
				callback();
		}
	}
}
