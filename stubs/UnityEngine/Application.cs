// Stand-in for Unity's UnityEngine.Application and Screen (engine not rebuilt): levels load through UnityHost's
// registered scene builders; the data folder is UnityHost.PersistentDataPath; the screen is 1280x720.
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		public static bool isPlaying => true;
		public static bool isEditor => false;
		/// <summary>
		/// Always Android in this stub, whatever machine runs it, unlike Unity, which reports the
		/// platform actually running.
		/// </summary>
		public static RuntimePlatform platform => RuntimePlatform.Android;
		public static int targetFrameRate { get; set; }
		public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int loadedLevel { get; internal set; }
		public static string loadedLevelName { get; internal set; } = "";
		public static string dataPath => Path.Combine(UnityHost.ProjectRoot, "src");
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(UnityHost.PersistentDataPath); return UnityHost.PersistentDataPath; }
		}

		public static void LoadLevel(string name) => UnityHost.RequestLevel(name);
		public static void LoadLevel(int index) => UnityHost.RequestLevel(UnityHost.LevelName(index) ?? index.ToString());
		public static AsyncOperation LoadLevelAsync(string name) => UnityHost.RequestLevelAsync(name);
		/// <summary>
		/// Only logs the URL here, unlike Unity, which opens it.
		/// </summary>
		public static void OpenURL(string url) => Debug.Log("OpenURL " + url);
		/// <summary>
		/// Only logs here, unlike Unity, which quits the player.
		/// </summary>
		public static void Quit() => Debug.Log("Application.Quit");
	}

	public static class Screen
	{
		public static int width => 1280;
		public static int height => 720;
	}

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
	}
}
