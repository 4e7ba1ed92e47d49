// Stand-in for Unity's UnityEngine.Debug (engine not rebuilt): logs go to the console, errors prefixed "ERROR: ".
// The game runs as a development build (GameGlobals.ConnectionType is Development), so its debug logs show.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		public static bool isDebugBuild => true;
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogWarning(object message) => Console.WriteLine("WARNING: " + message);
		public static void LogError(object message) => Console.WriteLine("ERROR: " + message);
		public static void DrawLine(Vector3 start, Vector3 end) { }
		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}
}
