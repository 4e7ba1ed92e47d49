using System;

/// <summary>
/// A Facebook friend who does not play the game yet (Graph API "me/invitable_friends").
/// </summary>
[Serializable]
public class FacebookNonAppFriend
{
	[Serializable]
	public class PictureData
	{
		public string url;
	}

	[Serializable]
	public class Picture
	{
		public PictureData data;
	}

	public string id;
	public string name;
	public Picture picture;
}
