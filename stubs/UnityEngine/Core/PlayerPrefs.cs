// Stand-in for the Unity engine: PlayerPrefs kept in PlayerPrefs.json in the data folder (written by Save).
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, float> floats = new Dictionary<string, float>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}

		static Store s_Store;
		static string s_LoadedFrom;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		// Read on first use, and again whenever the data folder changes.
		static Store Data {
			get {
				var path = FilePath;
				if (s_Store != null && s_LoadedFrom == path) return s_Store;
				s_LoadedFrom = path;
				s_Store = null;
				if (File.Exists(path)) {
					try { s_Store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)); }
					catch (JsonException e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
				}
				if (s_Store == null) s_Store = new Store();
				return s_Store;
			}
		}

		public static void SetInt(string key, int value) { var d = Data; d.floats.Remove(key); d.strings.Remove(key); d.ints[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetFloat(string key, float value) { var d = Data; d.ints.Remove(key); d.strings.Remove(key); d.floats[key] = value; }
		/// <summary>
		/// Unlike Unity, this stub has no one-argument GetFloat or GetString and no DeleteAll.
		/// </summary>
		public static float GetFloat(string key, float defaultValue) { float v; return Data.floats.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { var d = Data; d.ints.Remove(key); d.floats.Remove(key); d.strings[key] = value; }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static bool HasKey(string key) { var d = Data; return d.ints.ContainsKey(key) || d.floats.ContainsKey(key) || d.strings.ContainsKey(key); }
		public static void DeleteKey(string key) { var d = Data; d.ints.Remove(key); d.floats.Remove(key); d.strings.Remove(key); }

		public static void Save() {
			var d = Data;
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(d, Formatting.Indented));
		}
	}
}
