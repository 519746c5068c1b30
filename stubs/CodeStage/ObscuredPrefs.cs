// Stand-in for CodeStage Anti-Cheat Toolkit ObscuredPrefs: plain values kept in UnityEngine.PlayerPrefs.
using System.Globalization;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		public static int GetInt(string key, int defaultValue = 0) { return PlayerPrefs.GetInt(key, defaultValue); }
		public static void SetInt(string key, int value) { PlayerPrefs.SetInt(key, value); }

		public static float GetFloat(string key, float defaultValue = 0f) { return PlayerPrefs.GetFloat(key, defaultValue); }
		public static void SetFloat(string key, float value) { PlayerPrefs.SetFloat(key, value); }

		public static string GetString(string key, string defaultValue = "") { return PlayerPrefs.GetString(key, defaultValue); }
		public static void SetString(string key, string value) { PlayerPrefs.SetString(key, value); }

		// PlayerPrefs has no long or bool: longs are kept as invariant text, bools as 0/1.
		public static long GetLong(string key, long defaultValue = 0L)
		{
			long value;
			if (PlayerPrefs.HasKey(key) && long.TryParse(PlayerPrefs.GetString(key, ""), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
				return value;
			return defaultValue;
		}

		public static void DeleteKey(string key) { PlayerPrefs.DeleteKey(key); }
		public static void Save() { PlayerPrefs.Save(); }
	}
}
