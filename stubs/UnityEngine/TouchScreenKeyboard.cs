// Stand-in for Unity's UnityEngine.TouchScreenKeyboard (engine not rebuilt): there is no on-screen keyboard.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		public static bool isSupported => false;
		public static TouchScreenKeyboard Open(string text) => new TouchScreenKeyboard { text = text, done = true };
		public string text { get; set; } = "";
		public bool done { get; private set; }
	}
}
