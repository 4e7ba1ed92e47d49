// Stand-in for the Heyzap ads SDK (ad network not rebuilt): starting and fetching are accepted, but no ad is ever
// available and Show does nothing, so no ad is ever reported watched.
using System;

namespace Heyzap
{
	public static class HeyzapAds
	{
		public const int FLAG_NO_OPTIONS = 0;

		public static void Start(string publisherId, int options) { }
	}

	public static class HZIncentivizedAd
	{
		public static void Fetch() { }
		public static bool IsAvailable() { return false; }
		public static void Show() { }
		public static void SetDisplayListener(Action<string, string> listener) { }
	}
}
