// Stand-in for GameAnalytics' Unity SDK (GA.API..., GA.SettingsGA, GA_Queue, GA_Error; analytics service not
// rebuilt): every call is accepted and dropped; no device advertising id exists here.
namespace GA
{
	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName, float eventValue = 0) { }
		}

		public static class Business
		{
			public static void NewEvent(string eventName, string currency, int amount) { }
		}

		public static class Error
		{
			public static void NewErrorEvent(GA_Error.SeverityType severity, string message) { }
		}

		public static class User
		{
			public static void NewUser(string userID = null, string advertisingId = null) { }
		}

		public static class GenericInfo
		{
			public static void SetSessionUUID(string sessionUUID = null) { }
		}
	}

	public static class SettingsGA
	{
		public static string GetAdvertisingIDAndroid() { return null; }
	}
}

public static class GA_Queue
{
	public static void ForceSubmit() { }
}

public static class GA_Error
{
	public enum SeverityType { error }
}
