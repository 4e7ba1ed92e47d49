/*
 * Friend entries and the player's three friend lists: active friends, requests waiting on the
 * other side, and requests waiting on this player. FriendData.CalculateCurLvl converts a friend's
 * total Exp into a level through UserProgress.CalculateCurLvlAndExp.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;

[Serializable]
public class FriendData {
	/// <summary>
	/// Maps the JSON "_id" key onto MongoId.
	/// </summary>
	[JsonProperty(PropertyName = "_id")]
	public string MongoId;
	public string Name;
	public string FacebookId;
	public int Exp;
	public UserUnitData LeaderUnit;
	public int LastUsedTime;
	public int LastLoginTime;
	public int LastOrbSendTime;
	public int RequestTime;
	public int PvpPoints;

	public int CalculateCurLvl()
	{
		int curlvl = 1, expAtLvl = 0;
		UserProgress.CalculateCurLvlAndExp (this.Exp, ref curlvl, ref expAtLvl);
		return curlvl;
	}
}

[Serializable]
public class UserFriends {
	public List<FriendData> Active = new List<FriendData> ();
	public List<FriendData> PendingOtherApproval = new List<FriendData>();
	public List<FriendData> PendingSelfApproval = new List<FriendData>();
}
