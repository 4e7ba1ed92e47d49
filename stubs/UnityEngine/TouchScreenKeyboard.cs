// Stand-in for Unity's UnityEngine.TouchScreenKeyboard (engine not rebuilt): the on-screen keyboard that a field
// opens takes what the host types (UnityHost.TypeText), then closes.
namespace UnityEngine
{
	public class TouchScreenKeyboard
	{
		internal static TouchScreenKeyboard opened;

		public static bool isSupported => true;
		public static TouchScreenKeyboard Open(string text) => opened = new TouchScreenKeyboard { text = text };
		public string text { get; set; } = "";
		public bool done { get; internal set; }
	}

	public static partial class UnityHost
	{
		// Types this text into the keyboard open on the screen, in place of what it holds, and closes it; false
		// while none is open.
		public static bool TypeText(string text)
		{
			TouchScreenKeyboard keyboard = TouchScreenKeyboard.opened;
			if (keyboard == null) return false;
			TouchScreenKeyboard.opened = null;
			keyboard.text = text;
			keyboard.done = true;
			return true;
		}
	}
}
