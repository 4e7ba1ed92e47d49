// Stand-in for MobileAppTracker's MATSDK.MATBinding and MATEvent (attribution service not rebuilt): every call is
// accepted and dropped.
namespace MATSDK
{
	public class MATEvent
	{
		public string name;
		public string attribute1;
	}

	public static class MATBinding
	{
		public static void Init(string advertiserId, string conversionKey) { }
		public static void SetPackageName(string packageName) { }
		public static void SetUserId(string userId) { }
		public static void SetUserName(string userName) { }
		public static void SetFacebookUserId(string facebookUserId) { }
		public static void SetGoogleAdvertisingId(string advertisingId, bool limitAdTracking) { }
		public static void MeasureSession() { }
		public static void MeasureEvent(MATEvent matEvent) { }
	}
}
