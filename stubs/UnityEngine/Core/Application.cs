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
	}

	public sealed class QualitySettings
	{
		static int s_Level = 3;
		public static int GetQualityLevel() { return s_Level; }
		public static void DecreaseLevel(bool applyExpensiveChanges = false) { if (s_Level > 0) s_Level--; }
	}

	public class Handheld
	{
		public static int vibrations { get; private set; }
	}

	// No Java here: calls answer default values (an object for object results) and do nothing.
	public class AndroidJavaObject : IDisposable
	{
		public readonly string className;
		public AndroidJavaObject(string className, params object[] args) { this.className = className; }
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
