// Stand-in for Unity's Android bridge, UnityEngine.AndroidJavaClass/AndroidJavaObject (engine not rebuilt):
// there is no Java VM on this machine; calls do nothing and answer default values (an inert object where an
// AndroidJavaObject is asked for).
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args) { }
		public void Call(string methodName, params object[] args) { }
		public U Call<U>(string methodName, params object[] args) => Default<U>();
		public U GetStatic<U>(string fieldName) => Default<U>();
		public U CallStatic<U>(string methodName, params object[] args) => Default<U>();
		internal static U Default<U>() => typeof(U) == typeof(AndroidJavaObject) ? (U)(object)new AndroidJavaObject("") : default;
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}
}
