// Stand-in for Prime31's Facebook plug-in for Android (Facebook, FacebookAndroid, FacebookManager, P31Error, the
// result models and Json; Facebook is not reached from here): no Facebook session is ever open. Logging in raises
// loginFailedEvent, "me" answers an error, friend lists come back empty, pictures come back null; the rest is
// accepted and does nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
	}

	public class FacebookMeResult
	{
		public string id;
		public string name;
	}

	public class FacebookFriend
	{
		public string id;
	}

	public class FacebookFriendsResult
	{
		public List<FacebookFriend> data = new List<FacebookFriend>();
	}

	public static class FacebookManager
	{
		public static event Action sessionOpenedEvent;
		public static event Action<P31Error> loginFailedEvent;
		public static event Action<string> dialogCompletedWithUrlEvent;
		public static event Action<P31Error> dialogFailedEvent;

		internal static void RaiseLoginFailed()
		{
			if (loginFailedEvent != null) loginFailedEvent(new P31Error());
		}
	}

	public static class FacebookAndroid
	{
		public static void init(bool printKeyHash) { }
		public static bool isSessionValid() { return false; }
		public static void loginWithReadPermissions(string[] permissions) { FacebookManager.RaiseLoginFailed(); }
		public static void logout() { }
		public static void showDialog(string dialogType, Dictionary<string, string> parameters) { }
	}

	public class Facebook
	{
		const string NoSession = "No Facebook session is open.";
		public static readonly Facebook instance = new Facebook();

		public string accessToken { get { return null; } }

		public void getMe(Action<string, FacebookMeResult> completionHandler)
		{
			completionHandler(NoSession, null);
		}

		public void getFriends(Action<string, FacebookFriendsResult> completionHandler)
		{
			completionHandler(null, new FacebookFriendsResult());
		}

		public void graphRequest(string graphPath, Action<string, object> completionHandler)
		{
			completionHandler(NoSession, null);
		}

		public void fetchProfileImageForUserId(string userId, Action<Texture2D> completionHandler)
		{
			completionHandler(null);
		}

		public IEnumerator fetchImageAtUrl(string url, Action<Texture2D> completionHandler)
		{
			completionHandler(null);
			yield break;
		}
	}

	public static class Json
	{
		// Turns an object decoded from JSON (dictionaries and lists) into T, as Prime31's Json.decodeObject does.
		public static T decodeObject<T>(object jsonObject)
		{
			if (jsonObject == null) return default(T);
			var options = new JsonSerializerOptions { IncludeFields = true };
			return JsonSerializer.Deserialize<T>(JsonSerializer.Serialize(jsonObject), options);
		}
	}
}
