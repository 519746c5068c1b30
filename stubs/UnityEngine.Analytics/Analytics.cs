// Stand-in for Unity Analytics: each custom event is written as one log line; nothing is sent.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Analytics
{
	public enum AnalyticsResult
	{
		Ok,
		NotInitialized,
		AnalyticsDisabled,
		TooManyItems,
		SizeLimitReached,
		TooManyRequests,
		InvalidData,
		UnsupportedPlatform,
	}

	public static class Analytics
	{
		public static bool limitUserTracking { get; set; }

		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			var sb = new StringBuilder("Analytics: ").Append(customEventName);
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> pair in eventData)
					sb.Append(' ').Append(pair.Key).Append('=').Append(pair.Value);
			}
			Debug.Log(sb.ToString());
			return AnalyticsResult.Ok;
		}
	}
}
