// Stand-in for the Mixpanel Unity client (analytics service not rebuilt): events and profile updates are accepted
// and dropped.
using System.Collections.Generic;

public static class Mixpanel
{
	public static string Token;
	public static string DistinctID;

	public static void SendEvent(string eventName, string[] propertyNames, params object[] propertyValues) { }

	public static void SendProfile(string operation, string[] propertyNames, object[] propertyValues) { }

	public static void SendProfile(string operation, Dictionary<string, object> properties) { }
}
