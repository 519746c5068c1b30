// Stand-in for the Unity engine: Application (an Android player), SystemInfo, QualitySettings, Android Java calls, splash screen.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor, OSXPlayer, IPhonePlayer, Android, WSAPlayerX86, WSAPlayerX64, WSAPlayerARM, tvOS }

	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public sealed class Application
	{
		static string s_DataPath = Path.GetFullPath("save");

		// Host side: the data folder, the URLs opened, and whether the game asked to quit.
		public static void SetPersistentDataPath(string path) { s_DataPath = Path.GetFullPath(path); }
		public static bool quitRequested { get; private set; }

		public static string persistentDataPath { get { return s_DataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static string identifier { get { return "com.example.foam"; } }
		public static int targetFrameRate { get; set; } = -1;
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return true; } }

		public static void OpenURL(string url) {
			// The URL is only logged; Unity hands it to the system to open.
			Debug.Log("OpenURL: " + url);
		}

		/// <summary>
		/// The player keeps running after this, while Unity's Quit ends the application.
		/// </summary>
		public static void Quit() { quitRequested = true; }
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Phone"; } }
	}

	public sealed class QualitySettings
	{
		static int s_Level = 3;
		public static int GetQualityLevel() { return s_Level; }
		/// <summary>
		/// applyExpensiveChanges is ignored and only the stored level drops; Unity also applies the
		/// new level's settings.
		/// </summary>
		public static void DecreaseLevel(bool applyExpensiveChanges = false) { if (s_Level > 0) s_Level--; }
	}

	// No Java here: calls answer default values (an object for object results) and do nothing.
	public class AndroidJavaObject : IDisposable
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Dispose() { }
		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName); }
		public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(fieldName); }

		static T Answer<T>(string name) {
			if (typeof(T) == typeof(string)) return (T)(object)"";
			if (typeof(AndroidJavaObject).IsAssignableFrom(typeof(T))) return (T)(object)new AndroidJavaObject(name);
			return default(T);
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}

namespace UnityEngine.Rendering
{
	public class SplashScreen
	{
		public static bool isFinished { get { return true; } }
	}
}
