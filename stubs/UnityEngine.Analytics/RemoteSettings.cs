// Stand-in for Unity Remote Settings: no server, so every value is the default the caller gives.
namespace UnityEngine
{
	public static class RemoteSettings
	{
		public static float GetFloat(string key, float defaultValue = 0f) { return defaultValue; }
		public static int GetInt(string key, int defaultValue = 0) { return defaultValue; }
	}
}
