// Stand-in for Unity's UnityEngine.Input (engine not rebuilt): the mouse is what the host set through
// UnityHost.SetMouse; a press shows as GetMouseButtonDown for one frame. No keyboard.
namespace UnityEngine
{
	public enum KeyCode { Escape = 27, H = 104, F10 = 291 }

	public static class Input
	{
		internal static Vector3 mousePositionValue;
		internal static bool held;
		static bool wasHeld, down;

		internal static void BeginFrame()
		{
			down = held && !wasHeld;
			wasHeld = held;
		}

		internal static void Reset()
		{
			mousePositionValue = Vector3.zero;
			held = wasHeld = down = false;
		}

		public static Vector3 mousePosition => mousePositionValue;
		public static bool GetMouseButton(int button) => button == 0 && wasHeld;
		public static bool GetMouseButtonDown(int button) => button == 0 && down;
		public static bool GetKeyDown(KeyCode key) => false;
	}
}
