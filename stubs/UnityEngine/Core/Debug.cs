// Stand-in for the Unity engine: Debug logs to standard output with a prefix; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		static void Write(LogType type, string prefix, string message, string stack = "") {
			Console.Out.WriteLine(prefix + message);
			Application.RaiseLog(message, stack, type);
		}

		public static void Log(object message) { Write(LogType.Log, "[Log] ", message + ""); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write(LogType.Warning, "[Warning] ", message + ""); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Write(LogType.Error, "[Error] ", message + ""); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		public static void LogException(Exception exception) {
			string stack = exception.StackTrace ?? "";
			string where = stack.Split('\n')[0].Trim();
			Write(LogType.Exception, "[Exception] ", exception.GetType().Name + ": " + exception.Message + (where.Length > 0 ? " (" + where + ")" : ""), stack);
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}
}
