// Stand-in for Prime31's Etcetera and Google Cloud Messaging plug-ins for Android (no Android device or push service
// here): immersive mode and the native share sheet are accepted and do nothing; GCM registration raises
// registrationFailedEvent, so no push token is ever reported.
using System;
using System.Collections.Generic;

namespace Prime31
{
	public static class EtceteraAndroid
	{
		public static void enableImmersiveMode(bool shouldEnable) { }
		public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage) { }
	}

	public static class GoogleCloudMessagingManager
	{
		public static event Action<Dictionary<string, object>> notificationReceivedEvent;
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;
		public static event Action<string> unregistrationFailedEvent;
		public static event Action unregistrationSucceededEvent;

		internal static void RaiseRegistrationFailed(string error)
		{
			if (registrationFailedEvent != null) registrationFailedEvent(error);
		}
	}

	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
			GoogleCloudMessagingManager.RaiseRegistrationFailed("No push service here.");
		}
	}
}
