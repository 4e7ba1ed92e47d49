// Stand-in for Unity's UnityEngine.Time (engine not rebuilt): advanced by UnityHost.Step() by a fixed step per
// frame (UnityHost.FrameDeltaTime), so runs repeat.
namespace UnityEngine
{
	public static class Time
	{
		internal static double clock, fixedClock;   // kept in double so long runs stay exact
		public static float time => (float)clock;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float fixedTime => (float)fixedClock;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get; internal set; }
		public static int frameCount { get; internal set; }
		internal static float levelLoadTime;
		public static float timeSinceLevelLoad => time - levelLoadTime;

		internal static void Reset()
		{
			clock = fixedClock = 0;
			deltaTime = unscaledDeltaTime = realtimeSinceStartup = levelLoadTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
			frameCount = 0;
		}
	}
}
