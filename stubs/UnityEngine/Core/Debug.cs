// Stand-in for the Unity engine: Debug logs to standard output with a prefix; drawing calls do nothing.
using System;

namespace UnityEngine
{
	public sealed class Debug
	{
		static void Write(string prefix, string message) { Console.Out.WriteLine(prefix + message); }

		/// <summary>
		/// A null message logs as an empty string here; Unity logs the text Null.
		/// </summary>
		public static void Log(object message) { Write("[Log] ", message + ""); }
		public static void LogFormat(string format, params object[] args) { Log(string.Format(format, args)); }
		public static void LogWarning(object message) { Write("[Warning] ", message + ""); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Write("[Error] ", message + ""); }
		public static void LogErrorFormat(string format, params object[] args) { LogError(string.Format(format, args)); }
		/// <summary>
		/// Only the first stack line is printed; Unity logs the whole stack trace.
		/// </summary>
		public static void LogException(Exception exception) {
			string stack = exception.StackTrace ?? "";
			string where = stack.Split('\n')[0].Trim();
			Write("[Exception] ", exception.GetType().Name + ": " + exception.Message + (where.Length > 0 ? " (" + where + ")" : ""));
		}

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
	}
}
