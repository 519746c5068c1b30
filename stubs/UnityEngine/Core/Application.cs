// Stand-in for the Unity engine: Application (an Android player), SystemInfo, QualitySettings, Handheld, Android Java calls, splash screen.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16,
		WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27, tvOS = 31, Switch = 32
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
		French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
		Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
		Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
	}

	public enum LogType { Error, Assert, Warning, Log, Exception }

	public sealed class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;

		static string s_DataPath = Path.GetFullPath("save");
		static readonly List<string> s_OpenedUrls = new List<string>();

		// Host side: the data folder, the URLs opened, and whether the game asked to quit.
		public static void SetPersistentDataPath(string path) { s_DataPath = Path.GetFullPath(path); }
		public static IList<string> openedUrls { get { return s_OpenedUrls; } }
		public static bool quitRequested { get; private set; }

		public static string persistentDataPath { get { return s_DataPath; } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string temporaryCachePath { get { return Path.Combine(s_DataPath, "cache"); } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return true; } }
		public static bool isFocused { get { return true; } }
		public static string identifier { get { return "com.example.foam"; } }
		public static string version { get { return "1.0"; } }
		public static string productName { get { return "Foam"; } }
		public static string companyName { get { return "Example"; } }
		public static string unityVersion { get { return "2018.4.0f1"; } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return true; } }

		public static void OpenURL(string url) {
			s_OpenedUrls.Add(url);
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit() { quitRequested = true; }

		internal static void RaiseLog(string message, string stack, LogType type) {
			var h = logMessageReceived;
			if (h != null) h(message, stack, type);
		}
	}

	public sealed class SystemInfo
	{
		public static string deviceModel { get { return "Stand-in Phone"; } }
		public static string deviceName { get { return "Stand-in"; } }
		public static string deviceUniqueIdentifier { get { return "0000000000000000"; } }
		public static string operatingSystem { get { return "Android OS 9 / API-28"; } }
		public static int systemMemorySize { get { return 4096; } }
	}

	public sealed class QualitySettings
	{
		static int s_Level = 3;
		public static string[] names { get { return new[] { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" }; } }
		public static int GetQualityLevel() { return s_Level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true) { s_Level = Mathf.Clamp(index, 0, 5); }
		public static void DecreaseLevel(bool applyExpensiveChanges = false) { if (s_Level > 0) s_Level--; }
		public static void IncreaseLevel(bool applyExpensiveChanges = false) { if (s_Level < 5) s_Level++; }
	}

	public class Handheld
	{
		public static int vibrations { get; private set; }
		public static void Vibrate() { vibrations++; }
	}

	// No Java here: calls answer default values (an object for object results) and do nothing.
	public class AndroidJavaObject : IDisposable
	{
		public readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
		public void Dispose() { }
		public void Call(string methodName, params object[] args) { }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName); }
		public void CallStatic(string methodName, params object[] args) { }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName); }
		public FieldType Get<FieldType>(string fieldName) { return Answer<FieldType>(fieldName); }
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
