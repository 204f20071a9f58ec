// Stands in for UnityEngine.Debug: messages go to the console (standard output).
using System;

namespace UnityEngine
{
	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		/// <summary>
		/// Always true in this stub; Unity gives false in a non-development player build.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Host.Log(LogType.Log, message); }
		public static void Log(object message, Object context) { Host.Log(LogType.Log, message); }
		public static void LogWarning(object message) { Host.Log(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Host.Log(LogType.Warning, message); }
		public static void LogError(object message) { Host.Log(LogType.Error, message); }
		public static void LogError(object message, Object context) { Host.Log(LogType.Error, message); }
		public static void LogException(Exception exception) { Host.Log(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Host.Log(LogType.Exception, exception); }
		public static void Assert(bool condition) { if (!condition) Host.Log(LogType.Assert, "Assertion failed"); }
		public static void Assert(bool condition, object message) { if (!condition) Host.Log(LogType.Assert, message); }
		/// <summary>
		/// Does nothing here; Unity pauses the Editor.
		/// </summary>
		public static void Break() { }

		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
