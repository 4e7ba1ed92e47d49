/*
 * A serializable wrapper whose data list holds FacebookNonAppFriend entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class FacebookNonAppFriendsResult
{
	public List<FacebookNonAppFriend> data;
}
