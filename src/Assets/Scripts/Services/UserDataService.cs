/*
 * Talks to the game's web server for account, stage, friend and reward actions, and mirrors each
 * accepted result into the shared user record at
 * `SolvaraMonoSingleton<PersistentDataController>.Instance.User`. Each public method builds a
 * `WWWForm` with plain `build` and `restarts` fields, serialises its request to JSON, encrypts it
 * with `SolvaraAES` under a fresh IV sent in the `iv` field, and posts it to a PHP endpoint
 * through `WWWUtility`. The handler delegate returns false for transport errors. Otherwise it
 * treats a reply starting with an error marker as a server refusal, or decrypts the body with the
 * same IV, deserialises it, updates `User` and raises an event or callback. `Reset` starts a
 * coroutine that waits for local data and the server clock before the first user pull. Most
 * requests send `User.MongoId`, which `Signup` and the restore calls set from a 24-character
 * reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// User data service.
/// Communicate with WebServer http server to manager player data, and pull/push player related data (login etc)
/// </summary>
public class UserDataService : SolvaraMonoSingleton<UserDataService>
{
	
	#region Server Request Callback Delegate
	/// <summary>
	/// Parameterless notification: subscribers learn that something changed and read the new state
	/// from `User` themselves.
	/// </summary>
	public delegate void OnDataChangeDelegate();
	/// <summary>
	/// Carries a success flag plus a message, which is either the server's raw reply, a decrypted
	/// id or a user-facing error text, depending on the raising method.
	/// </summary>
	public delegate void OnWebCallCompleteDelegate(bool success, string msg);
	public delegate void OnStartGameCompleteDelegate(bool success,  StartGameReturnData returnData);
	public delegate void OnUsePromoCodeCompleteDelegate(bool success,  PromoCodeReturnData returnData);
	/// <summary>
	/// The `FriendData` argument is the same object the caller passed to `SendFriendOrb`, so
	/// subscribers can tell which friend row to refresh.
	/// </summary>
	public delegate void OnSendFriendOrbCompleteDelegate(FriendData friend, bool success, SendFriendOrbReturnData returnData);
	public delegate void OnFacebookInviteCompleteDelegate(bool success, string[] names);
	
	/// <summary>
	/// Decrypted reply of both stage-start endpoints, filled by Newtonsoft by matching JSON keys to
	/// these field names. Both start methods overwrite local stamina from `StaminaLeft` and
	/// `LastStamRegen`. Only the single-player path also adds `OrbsEarned` and swaps in
	/// `Strangers`. The rest travels to the caller unchanged.
	/// </summary>
	[Serializable]
	public class StartGameReturnData
	{
		public int WorldId;
		public int ChapterId;
		public StageData StageData;
		public int StaminaLeft;
		public int LastStamRegen;
		public int RandomSeed;
		public int OrbsEarned;
		public string GameInstanceId;
		public FriendData[] Strangers;
	}
	
	/// <summary>
	/// Decrypted reply of `stageComplete.php`; `CompleteGame` overwrites stamina from it and
	/// appends `UnitsCaptured` to `User.Units`, while coin, gem, orb and exp gains come from the
	/// client's own earnings object instead.
	/// </summary>
	[Serializable]
	public class EndGameReturnData
	{
		public int StaminaLeft;
		public int LastStamRegen;
		public UserUnitData[] UnitsCaptured;
	}

	/// <summary>
	/// Reward granted by a referral code; either `Units` or `Currencies` may be null, and
	/// `EnterReferralCode` checks each before applying it, appending units and adding each currency
	/// amount to the current total.
	/// </summary>
	[Serializable]
	public class PromoCodeReturnData
	{
		public UserUnitData[] Units;
		public UserCurrencies Currencies;
		public string Text;
		public string MongoId;
	}

	/// <summary>
	/// `NewInvites` maps each name the server accepted to an invite timestamp; `FBInviteFriends`
	/// copies every pair into `User.FbFriendInviteTimestamp` and reports the keys as the successful
	/// names.
	/// </summary>
	[Serializable]
	public class FacebookInviteReturnData 
	{
		public MailData Mail;
		public Dictionary<string, int> NewInvites;
	}
	
	/// <summary>
	/// Server-side truth after an orb gift: `CurrentOrbs` replaces the local orb count outright
	/// rather than being added, and `SentTime` replaces the optimistic timestamp written before the
	/// request.
	/// </summary>
	[Serializable]
	public class SendFriendOrbReturnData
	{
		public int CurrentOrbs;
		public int SentTime;
	}

	/// <summary>
	/// Both values replace local state wholesale: `GemsLeft` becomes the gem count and the
	/// dictionary replaces the entire limited-duration start-time map, including entries for other
	/// chapters.
	/// </summary>
	[Serializable]
	public class ResetChapterReturnObject
	{
		public int GemsLeft;
		public Dictionary<string, int> LimitedDurationChapterStartTime;
	}

	/// <summary>
	/// Whole seconds of `Time.realtimeSinceStartup` at the last successful user pull, with -1
	/// meaning never pulled. The cast truncates, so a pull at 12.7 s stores 12. A pull at 0.4 s
	/// stores 0, which still counts as pulled because the test is `&gt;= 0`. `Reset` sets it back
	/// to -1.
	/// </summary>
	private int _userDataPullTimeSinceStartup = -1;
	public bool IsUserDataPulled { get { return _userDataPullTimeSinceStartup >= 0; } }
	public int UserDataLastPulledTimeSinceStartup { get { return _userDataPullTimeSinceStartup; } }
	/// <summary>
	/// Raised only after a successful pull has replaced `User`, run the lock pass and possibly
	/// saved. It fires before the per-call callback, so subscribers see the new record first.
	/// </summary>
	public event OnDataChangeDelegate OnUserDataPulled;

	/// <summary>
	/// Co-op starts report through this event rather than a callback: false with null data for an
	/// error reply, true with the decoded data on success; a transport error raises nothing from
	/// the handler.
	/// </summary>
	public event OnStartGameCompleteDelegate OnStartCoOpGameComplete;

	/// <summary>
	/// Raised by `CompleteGame` in three cases: when it skips submission for a missing game
	/// instance id, after an error reply, and after a successful reply has been applied. Listeners
	/// waiting on a submission therefore hear back in each of those cases.
	/// </summary>
	public event OnDataChangeDelegate OnSubmitGameResultComplete;
	
	/// <summary>
	/// Same -1-means-never scheme as the user-pull marker, set by `UpdateFriendList` after it
	/// replaces `User.Friends` and cleared by `Reset`.
	/// </summary>
	private int _friendDataPullTimeSinceStartup = -1;
	public bool IsFriendDataPulled { get { return _friendDataPullTimeSinceStartup >= 0; } }
	public int FriendDataLastPulledTimeSinceStartup { get { return _friendDataPullTimeSinceStartup; } }
	
	public event OnDataChangeDelegate OnFriendListRefresh;

	/// <summary>
	/// Raised by `EnterReferralCode` with false and null for an error reply, or true and the reward
	/// data after units and currencies have been applied.
	/// </summary>
	public event OnUsePromoCodeCompleteDelegate OnUsePromoCodeComplete;

	/// <summary>
	/// Raised after friend calls have edited the lists in `User.Friends`. `FriendSearchAndAdd`
	/// edits `PendingOtherApproval` without raising it.
	/// </summary>
	public event OnDataChangeDelegate OnFriendDataChanged;
	/// <summary>
	/// Raised with false and null data when the orb send is rolled back, and with true and the
	/// server data after orbs and the send time are updated.
	/// </summary>
	public event OnSendFriendOrbCompleteDelegate OnSendFriendOrbComplete;
	
	/// <summary>
	/// Gets false with a readable message for an error or duplicate-name reply, and true with the
	/// new 24-character id on success; a decrypted reply of any other length raises nothing.
	/// </summary>
	public event OnWebCallCompleteDelegate OnSignupComplete;
	
	/// <summary>
	/// Raised only for non-error replies, with the decrypted text whether or not it was a valid
	/// 24-character id, so subscribers must check the text themselves.
	/// </summary>
	public event OnWebCallCompleteDelegate OnRestoreUsingFacebookComplete;
	
	/// <summary>
	/// Raised with the raw undecrypted reply text for both outcomes of `LinkFacebookAccount`,
	/// alongside that method's optional callback.
	/// </summary>
	public event OnWebCallCompleteDelegate OnFacebookLinkComplete;
	/// <summary>
	/// Raised by `FBInviteFriends`; the name array is null on failure and holds only the names the
	/// server accepted on success.
	/// </summary>
	public event OnFacebookInviteCompleteDelegate OnFacebookInviteComplete;
	#endregion

	/// <summary>
	/// `DontDestroyOnLoad` keeps this service, its event subscribers and both pull markers alive
	/// across scene loads, including the reload to `PreLoadScene` that `PullDataFromServer`
	/// triggers for an invalid user.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake();
		
		DontDestroyOnLoad(this);
	}

	/// <summary>
	/// Polls once per frame with `yield return null`. It waits first for `PersistentDataController`
	/// to initialise, because the pull reads `User.RestartVersion` and `User.MongoId`. It then
	/// waits for the server clock. Only after both does it send the pull.
	/// </summary>
	private IEnumerator WaitForTimeAndPullData()
	{
		while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		
		while(!SolvaraMonoSingleton<GeneralService>.Instance.IsServerClockLoaded)
		{
			yield return null;
		}
		
		PullDataFromServer();
	}
	
	/// <summary>
	/// Marks both user and friend data as not pulled, so `IsUserDataPulled` and
	/// `IsFriendDataPulled` read false until the next success. It then starts the waiting
	/// coroutine, and each call starts a separate one.
	/// </summary>
	public void Reset()
	{
		_userDataPullTimeSinceStartup = -1;
		_friendDataPullTimeSinceStartup = -1;
		StartCoroutine(WaitForTimeAndPullData());
	}
	
	/// <summary>
	/// Request user data from web server. Callback OnUserDataPulled if success.
	/// </summary>
	public void PullDataFromServer(Action callback = null)
	{
		// Only `build`, the platform flag and `restarts` travel in clear; the user id and password
		// go inside the encrypted `data` field.
		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("android", "1"); //used to indicate data from client is Android build
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		// The IV is generated per request and captured by the handler closure, which decrypts the
		// reply with the same `ivString`.
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		
		// `Utility.MyPassword` returns the password and outputs the IV it used for it. Both go
		// into the payload, so the server receives that second IV alongside the password.
		string passwordIvString = string.Empty;
		reqDict["password"] = Utility.MyPassword(out passwordIvString);
		reqDict["passwordIv"] = passwordIvString; 
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/dataUser.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www)
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			// An error reply is logged and treated as handled, with no event and no callback. If
			// it mentions an invalid user, the local account is wiped in order: a fresh `UserData`
			// is assigned and saved, then all `PlayerPrefs` are deleted, then `PreLoadScene` is
			// loaded.
			if(www.text.StartsWith("error:"))
			{	
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				
				if(www.text.Contains("invalid user"))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User = new UserData(); //reset userData
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
					PlayerPrefs.DeleteAll();
					Application.LoadLevel("PreLoadScene");
				}
				return true;
			}
			
			if (UnityEngine.Debug.isDebugBuild) Debug.Log("dataUser.php");

			// A reply that cannot be decrypted is logged as a warning and treated as handled.
			// `User`, the pull marker, the event and the callback are all left untouched.
			string dataStr = string.Empty;
			try
			{
				dataStr = SolvaraAES.Instance.Decrypt (www.text, ivString);
			}
			catch
			{
				Debug.LogWarning(www.text);
				return true;
			}

			if (UnityEngine.Debug.isDebugBuild) Debug.Log("dataUser.php: " + dataStr);
			
			// The deserialised record replaces `User` as a whole object, so any local-only field
			// values are discarded in favour of the server copy. `UnitsOwnedBefore` is then sorted
			// with its element type's default ordering.
			UserData userData = JsonConvert.DeserializeObject<UserData>(dataStr);
			
			SolvaraMonoSingleton<PersistentDataController>.Instance.User = userData;
			//sort units by original unlock time
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Sort();
			// `LockedUnits` holds unit ids. For each id, the first unit with a matching `MongoId`
			// gets `Lock = true`, and the inner `break` stops the search there. Ids with no match
			// are skipped. With 3 locked ids and 200 units this costs at most 600 comparisons.
			for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LockedUnits.Count; i++)
			{
				for(int j = 0; j < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; j++)
				{
					if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[j].MongoId == SolvaraMonoSingleton<PersistentDataController>.Instance.User.LockedUnits[i])
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[j].Lock = true;
						break;
					}	
				}
			}
			
			// The record is saved locally only when it carries a non-empty id, so a reply without
			// an id is kept in memory but not persisted.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId != null && SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId.Length > 0)
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
			
			// The marker is set before the event and callback run, so handlers already see
			// `IsUserDataPulled` as true.
			_userDataPullTimeSinceStartup = (int)Time.realtimeSinceStartup;
			if(OnUserDataPulled != null) OnUserDataPulled();
			if(callback != null) callback();
			return true;
		});
	}
	
	/// <summary>
	/// Facebook login.
	/// </summary>
	public void LinkFacebookAccount(string fbId, string name, Action<bool, string> onComplete = null)
	{
		// Links the given Facebook id to the current user. A non-error reply is not decrypted: its
		// raw text goes to both the event and the callback, and `User.FacebookId` is set locally.
		// An error reply reports false with the raw text. The analytics profile update runs only
		// on success and only when analytics are enabled.
		Debug.Log("Facebook Login for id:" + fbId);

		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["fbId"] = fbId;
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountFbLink.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountFbLink.php: " + www.text);
				if (!www.text.StartsWith("error:"))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId = fbId;
					if(OnFacebookLinkComplete != null) OnFacebookLinkComplete(true, www.text);
					if(onComplete != null) onComplete(true, www.text);
					if(GameGlobals.ActivateAnalytics)
					{
						Mixpanel.DistinctID = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
						Mixpanel.SendProfile("$set", new string[]{"facebookId", "username", "id", "$name"}, new object[]{fbId, SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId, name});
					}
					return true;
				}
				else
				{
					if(OnFacebookLinkComplete != null) OnFacebookLinkComplete(false, www.text);
					if(onComplete != null) onComplete(false, www.text);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
			}
		});
	}
	
	/// <summary>
	/// Restores the user data from FB login.
	/// </summary>
	public void RestoreUsingFacebook(string fbId, string fbName)
	{
		// Sends only the Facebook id and no user id, because the reply is meant to supply the
		// account id. A decrypted reply of exactly 24 characters replaces `User.MongoId`; any
		// other text is still passed to the event. An error reply opens the dialog with the raw
		// text, prefix included.
		Debug.Log("Facebook Login for id:" + fbId);

		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["fbId"] = fbId;
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountFbRestore.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(!www.text.StartsWith("error:"))
				{
					string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
					if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountFbRestore.php: " + text);
					if(text.Length == 24) //mongoID length
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
					}
					if(OnRestoreUsingFacebookComplete != null) OnRestoreUsingFacebookComplete(true, text);
					if(GameGlobals.ActivateAnalytics)
					{
						Mixpanel.DistinctID = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
						Mixpanel.SendProfile("$set", new string[]{"facebookId", "username", "id", "$name"}, new object[]{fbId, SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId, fbName});
					}
					return true;
				}
				else
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
			}
		});
	}

	/// <summary>
	/// Username and password travel inside the encrypted payload. An error reply shows the dialog
	/// with the `error: ` prefix stripped, so `error: xyz` displays as `xyz`, while the callback
	/// receives the unstripped text. A success reply only replaces `User.MongoId` when the
	/// decrypted text is 24 characters long.
	/// </summary>
	public void RestoreUsingPassword(string userName, string password, Action<bool, string> onComplete)
	{
		WWWForm form = new WWWForm();

		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["userName"] = userName;
		reqDict["password"] = password;
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountPasswordRestore.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountPasswordRestore.php: " + www.text);
				if(!www.text.StartsWith("error:"))
				{
					string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
					if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountPasswordRestore.php: " + text);
					if(text.Length == 24) //mongoID length
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
					}
					if(onComplete != null) onComplete(true, text);
					if(GameGlobals.ActivateAnalytics)
					{
						Mixpanel.DistinctID = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
						Mixpanel.SendProfile("$set", new string[]{"username", "id"}, new object[]{SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId});
					}
					return true;
				}
				else
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text.Replace ("error: ", string.Empty), "Ok", null);
					if(onComplete != null) onComplete(false, www.text);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
			}
		});
	}

	/// <summary>
	/// A `Hashtable` with the int stored directly serialises `goPlayId` as a JSON number.
	/// `RestoreUsingGoPlay` sends it as a string instead. `User.GoPlayId` is set locally only for a
	/// non-error reply, which is not decrypted.
	/// </summary>
	public void LinkGoPlayAccount(int goplayId, Action<bool, string> onComplete = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Hashtable reqDict = new Hashtable(2);
		reqDict["goPlayId"] = goplayId;
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;

		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountGoPlayLink.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountGoPlayLink.php: " + www.text);
				if (!www.text.StartsWith("error:"))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.GoPlayId = goplayId;

					if(onComplete != null) onComplete(true, www.text);
					return true;
				}
				else
				{
					if(onComplete != null) onComplete(false, www.text);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
			}
		});
	}
		
	/// <summary>
	/// Same flow as the Facebook restore, keyed by the GoPlay id sent as a string. A 24-character
	/// decrypted reply becomes `User.MongoId`. The callback gets true with the decrypted text even
	/// when it had another length. On an error reply the dialog is shown before the false callback.
	/// </summary>
	public void RestoreUsingGoPlay(int goPlayId, Action<bool, string> onComplete = null)
	{
		Debug.Log("GoPlay Login for id:" + goPlayId);

		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["goPlayId"] = goPlayId.ToString();

		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountGoPlayRestore.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(!www.text.StartsWith("error:"))
				{
					string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
					if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountGoPlayRestore.php: " + text);
					if(text.Length == 24) //mongoID length
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
					}
					if(onComplete != null) onComplete(true, text);
					if(GameGlobals.ActivateAnalytics)
					{
						Mixpanel.DistinctID = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
						Mixpanel.SendProfile("$set", new string[]{"goPlayId", "username", "id"}, new object[]{goPlayId, SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId});
					}
					return true;
				}
				else
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					if(onComplete != null) onComplete(false, www.text);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
			}
		});
	}

	/// <summary>
	/// Creates an account; no user id is sent because the server returns it. The reply is checked
	/// in order: an `error:` prefix, then a plaintext `duplicate` marker, and only then decrypted.
	/// So both refusal markers must arrive unencrypted. Defaults send fbId "0" and goPlayId 0.
	/// </summary>
	public void Signup(string name, int initialUnitNum, string fbId = "0", int goPlayId = 0, string email = null, string password = null)
	{
		WWWForm form = new WWWForm();
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqDict = new Hashtable(4);
		reqDict["name"] = name;
		reqDict["unit"] = initialUnitNum;
		reqDict["fbId"] = fbId;
		reqDict["goPlayId"] = goPlayId;

		// Email and password are added only as a pair; if either is null, neither key appears in
		// the request.
		if(email != null && password != null)
		{
			reqDict["email"] = email;
			reqDict["password"] = password;
		}

		reqDict["preferredLanguage"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;

		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/accountNew.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if(OnSignupComplete != null) OnSignupComplete(false, www.text.Replace("error: ", string.Empty));
				return true;
			}
			if(www.text.StartsWith("duplicate"))
			{
				Debug.LogWarning("Duplicate Username During Acct Creation Response:[" + www.text + "]!");
				if(OnSignupComplete != null) OnSignupComplete(false, "Sorry, that name is already in use!");
				return true;
			}
			Debug.Log (www.text);
			string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
			// Only a 24-character decrypted reply is taken as the new account id; anything else is
			// logged and no `OnSignupComplete` is raised.
			if(text.Length == 24) //24 is length of mongoID
			{
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = text;
				if(OnSignupComplete != null) OnSignupComplete(true, text);
				return true;
			}
			else
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + text + "]!");
				return true;
			}
		});
	}

	/// <summary>
	/// Reports true only for a reply starting with `true`; an error reply or any other text reports
	/// false. No local user data is changed here.
	/// </summary>
	public void DeleteAccount(Action<bool> onComplete)
	{
		WWWForm form = new WWWForm();
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqTable = new Hashtable(1);
		reqTable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqTable), ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/accountDelete.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate (WWW www)
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if(onComplete != null) onComplete(false);
				return true;
			}
			if(www.text.StartsWith("true"))
			{
				if(onComplete != null) onComplete(true);
			}
			else
			{
				if(onComplete != null) onComplete(false);
			}
			return true;
		});
	}

	/// <summary>
	/// Sends the user's preferred language as `lang`. The reply is never decrypted: success passes
	/// the raw text, and failure passes it with the `error: ` prefix stripped.
	/// </summary>
	public void ForgetPassword(string userName, string email, Action<bool, string> onComplete)
	{
		WWWForm form = new WWWForm();

		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqDict = new Hashtable(4);
		reqDict["userName"] = userName;
		reqDict["email"] = email;
		reqDict["lang"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage;

		string serialisedData = JsonConvert.SerializeObject(reqDict);
		Debug.Log(serialisedData);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/accountPasswordForget.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountPasswordForget.php: " + www.text);
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if(onComplete != null) onComplete(false, www.text.Replace("error: ", string.Empty));
				return true;
			}	
			else
			{
				if(onComplete != null) onComplete(true, www.text);
				return true;
			}
		});
	}
	
	/// <summary>
	/// Start single player game and callback OnStartGameComplete if good response,
	/// which contain stage and stam info;
	/// </summary>
	public void StartSinglePlayerGame(WorldData world, ChapterData chapter, StageData stage, FriendData friend, Action<bool, StartGameReturnData> onComplete)
	{
		WWWForm form = new WWWForm();
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("iv", ivString);
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("android", "1"); //used to indicate data from is android build
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		Hashtable plist = new Hashtable(7);
		plist["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		
		int teamIndex = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
		plist["team"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[teamIndex];
		
		if(friend != null)
		{
			plist["friendId"] = friend.MongoId;
			plist["friendUnit"] = friend.LeaderUnit;
		}
		plist["world"] = world.Id.ToString();
		plist["chapter"] = chapter.Id.ToString();
		plist["stage"] = stage.Id;

		string passwordIvString = string.Empty;
		plist["password"] = Utility.MyPassword(out passwordIvString);
		plist["passwordIv"] = passwordIvString; 
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(plist), ivString));
		form.AddField("iv", ivString);
	
		string restAPI = GameGlobals.WebServerAddr + "/stageStartSinglePlayer.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, false, true, delegate(WWW www) 
		{
			// The callback runs with false before the handler returns false, so it fires once for
			// every transport failure the helper reports.
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if(onComplete != null) onComplete(false, null);
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					if(onComplete != null) onComplete(false, null);
					return true;
				}
				
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(www.text);
				
				string data = SolvaraAES.Instance.Decrypt(www.text, ivString);
				StartGameReturnData structuredData = JsonConvert.DeserializeObject<StartGameReturnData>(data);
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = structuredData.StaminaLeft;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = structuredData.LastStamRegen;
				//replicate server OrbsEarned here first, instead of waiting for server game complete response
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += structuredData.OrbsEarned;
				
				//update records
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesAttempted++;
				if(world.Type == WorldTypeEnum.MainCampaign)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesAttempted++;
				else if(world.Type == WorldTypeEnum.Event)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesAttempted++;
				
				// A non-empty `Strangers` list replaces the local list and counts a stranger use.
				// Only when no strangers came back does a passed friend get its `LastUsedTime`
				// stamped with server time and count as a friend use. So a returned stranger list
				// takes precedence over the friend.
				if(structuredData.Strangers.Length > 0)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Clear();
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.AddRange(structuredData.Strangers);
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StrangersUsed++;
				}
				else if(friend != null)
				{
					friend.LastUsedTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendsUsed++;
				}
				
				//server equivalent is done upon receiving the hostatcap packet
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.SPModeAttempted++;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalStaminaUsed += stage.StaminaReq;
				
				// For a limited-time chapter that `ProcessTimeLimitedEvent` reports as not yet
				// open, the start time is recorded under the key `worldId-chapterId`, for example
				// `3-12` for world 3 chapter 12, with the current server timestamp.
				if(chapter.IsLimitedTime)
				{
					bool isChapterOpen, isChapterAvailable;
					int startTime;
					StageDataUtility.ProcessTimeLimitedEvent(world, chapter, out isChapterOpen, out isChapterAvailable, out startTime);
					if(!isChapterOpen)
					{
						string chapterKey = world.Id + "-" + chapter.Id;
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime[chapterKey] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
					}
				}
				
				// The callback runs before analytics. "Farm" in the event means the stage was
				// already in `StagesCleared` when the start succeeded.
				if(onComplete != null) onComplete(true, structuredData);
				
				if(GameGlobals.ActivateAnalytics)
				{
					bool isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stage.Id);
					//for server computing avg power and total num of units
					GA.API.Design.NewEvent("Start SP:" + stage.Id + ":" + (isFarming? "Farm" : "New"));
					Mixpanel.SendEvent ("Start SP", new string[]{"Id", "IsFarming"}, new object[]{stage.Id, isFarming, SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex)});

				}	
				return true;
			}
		});
	}

	
	/// <summary>
	/// Unlike single-player, the team and co-op player uids are passed in, no friend or stranger
	/// data is sent, and the result arrives through `OnStartCoOpGameComplete`. Earned orbs are not
	/// added locally. The limited-time chapter check runs before the record counters here, using
	/// the same `worldId-chapterId` key.
	/// </summary>
	public void StartCoOpGame(WorldData world, ChapterData chapter, StageData stage, UserUnitData[] team, string[] playersUid)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("android", "1"); //used to indicate data from is android build
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();

		Hashtable reqTable = new Hashtable(6);
		reqTable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqTable["team"] = team;
		reqTable["world"] = world.Id.ToString();
		reqTable["chapter"] = chapter.Id.ToString();
		reqTable["stage"] = stage.Id;
		reqTable["playersUid"] = playersUid;

		string passwordIvString = string.Empty;
		reqTable["password"] = Utility.MyPassword(out passwordIvString);
		reqTable["passwordIv"] = passwordIvString; 
		
		string jsonStr = JsonConvert.SerializeObject(reqTable);
		form.AddField("data", SolvaraAES.Instance.Encrypt(jsonStr, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/stageStartCoop.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{	
				if(www.text.StartsWith("error:"))
				{
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					if(OnStartCoOpGameComplete != null) OnStartCoOpGameComplete(false, null);
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(www.text);
				string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(text);
				StartGameReturnData structuredData = JsonConvert.DeserializeObject<StartGameReturnData>(text);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = structuredData.StaminaLeft;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = structuredData.LastStamRegen;
				
				if(chapter.IsLimitedTime)
				{
					bool isChapterOpen, isChapterAvailable;
					int startTime;
					StageDataUtility.ProcessTimeLimitedEvent(world, chapter, out isChapterOpen, out isChapterAvailable, out startTime);
					if(!isChapterOpen)
					{
						string chapterKey = world.Id + "-" + chapter.Id;
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime[chapterKey] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
					}
				}
				//update records
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesAttempted++;
				if(world.Type == WorldTypeEnum.MainCampaign)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesAttempted++;
				else if(world.Type == WorldTypeEnum.Event)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesAttempted++;
				
				//server equivalent is done upon receiving the hostatcap packet
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeAttempted++;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalStaminaUsed += stage.StaminaReq;
				
				if(OnStartCoOpGameComplete != null) OnStartCoOpGameComplete(true, structuredData);
				
				if(GameGlobals.ActivateAnalytics)
				{
					// The farm flag is read from `StagesCleared` as it stands when the start reply
					// arrives; the player count sent is the length of `playersUid`.
					bool isFarming = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(stage.Id);
					GA.API.Design.NewEvent("Start Coop:" + stage.Id + ":" + (isFarming? "Farm" : "New"));
					Mixpanel.SendEvent ("Start Coop", new string[]{"Id", "IsFarming", "Players"}, new object[]{stage.Id, isFarming, playersUid.Length});
					
				}

				return true;
			}
		});
	}
	#region End Game
	/// <summary>
	/// Submits a finished stage and then applies rewards locally. A null game instance id skips the
	/// request entirely but still raises `OnSubmitGameResultComplete`. `hasPreReq` is computed from
	/// the stage requirements and difficulty before sending. It goes to the server and also decides
	/// whether the stage is marked cleared locally.
	/// </summary>
	public void CompleteGame(CoreGameSetup setup, CoreGameEarnings gameEarnings)
	{
		if(setup.GameInstanceId == null)
		{
			Debug.LogWarning("Trying to submit game wth invalid game instance id. Skipped submission.");
			if(OnSubmitGameResultComplete != null) OnSubmitGameResultComplete();
			return;
		}
		
		bool hasPreReq = StageDataUtility.IsRequirementCleared(setup.StageData.Requirements, setup.Difficulty);

		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		
		Hashtable reqTable = new Hashtable(10);
		reqTable["mode"] = setup.GameMode.ToString();
		reqTable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqTable["hasPreReq"] = hasPreReq;
		reqTable["stage"] = setup.StageId;
		reqTable["gameId"] = setup.GameInstanceId;
		reqTable["team"] = setup.Team1StartingUnits;
		// Both check flags are sent as 1 or 0 from their `.Value`.
		reqTable["check"] = setup.Check.Value? 1 : 0;
		reqTable["check2"] = setup.Check2.Value? 1 : 0;
		reqTable["earnings"] = gameEarnings;
		reqTable["clientRecords"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated;
		
		// Daily missions flagged `IsUpdatedOnClient` are packed as id and current value. Each flag
		// is cleared as soon as it is packed, before the server answers, so the next submission
		// only carries missions changed after this one. The capacity of 4 is just the starting
		// list size.
		List<UpdatedMission> updatedDailyMissions = new List<UpdatedMission>(4);
		for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
		{
			MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i];
			if(mission.IsUpdatedOnClient)
			{
				UpdatedMission updatedMission = new UpdatedMission();
				updatedMission.Id = mission.Id;
				updatedMission.CurValue = mission.CurValue;
				mission.IsUpdatedOnClient = false;
				updatedDailyMissions.Add(updatedMission);
			}
		}
		reqTable["updatedDailyMissions"] = updatedDailyMissions.ToArray();
		
		// Event missions get the same pack-and-clear treatment as daily missions, into a separate
		// array key.
		List<UpdatedMission> updatedEventMissions = new List<UpdatedMission>(4);
		for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
		{
			MissionData mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i];
			if(mission.IsUpdatedOnClient)
			{
				UpdatedMission updatedMission = new UpdatedMission();
				updatedMission.Id = mission.Id;
				updatedMission.CurValue = mission.CurValue;
				mission.IsUpdatedOnClient = false;
				updatedEventMissions.Add(updatedMission);
			}
		}
		reqTable["updatedEventMissions"] = updatedEventMissions.ToArray();
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqTable), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/stageComplete.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, false, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{	
				// An error reply drops the in-progress `SaveGame`, saves, and raises the
				// completion event without applying any rewards or record changes.
				if(www.text.StartsWith("error:"))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					if(OnSubmitGameResultComplete != null) OnSubmitGameResultComplete();
					return true;
				}
				
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(www.text);
				string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(text);
				// Stamina is overwritten from the server, server-created captured units are
				// appended, and coins, gems, orbs and exp are added from the client's
				// `gameEarnings`. For example, 1000 coins plus 150 earned gives 1150.
				EndGameReturnData structuredData = JsonConvert.DeserializeObject<EndGameReturnData>(text);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = structuredData.StaminaLeft;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = structuredData.LastStamRegen;
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.AddRange(structuredData.UnitsCaptured);
				//Update Coins Gems Orbs earned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += gameEarnings.CoinsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += gameEarnings.GemsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += gameEarnings.OrbsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp += gameEarnings.PlayerExpEarned;
				
				//update records, should be same as server's code
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += gameEarnings.CoinsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromStages += gameEarnings.CoinsEarned;
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += gameEarnings.OrbsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromStages += gameEarnings.OrbsEarned;
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gameEarnings.GemsEarned;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalEventTokensGained += gameEarnings.EventTokensEarned;
				
				// Counts each unit in the client's `CapturedUnits` list toward the capture totals
				// and one element counter, looked up by `UnitNum`. `ElementEnum.Nature` feeds
				// `GrassUnitsCaptured`. An element outside the five checked only bumps the totals.
				for(int i = 0; i < gameEarnings.CapturedUnits.Count; i++)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsCaptured++;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
					//server already pushed new unit data
					UnitData capturedUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(gameEarnings.CapturedUnits[i].UnitNum);
					if(capturedUnitData.Elem == ElementEnum.Dark)
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsCaptured++;
					else if(capturedUnitData.Elem == ElementEnum.Light)
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsCaptured++;
					else if(capturedUnitData.Elem == ElementEnum.Fire)
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsCaptured++;
					else if(capturedUnitData.Elem == ElementEnum.Water)
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsCaptured++;
					else if(capturedUnitData.Elem == ElementEnum.Nature)
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsCaptured++;
				}
				// Copies the size of `UnitsOwnedBefore` as it stands; the list itself is not
				// extended with this game's captures here.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UniqueUnitsOwned = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Count;
				
				// Starts as true so that, when the prerequisite is not met, analytics report the
				// run as "Farm". With the prerequisite met it becomes whether the stage id was
				// already cleared. For a stage not yet in `StagesCleared` that gives false, a
				// "First Clear" event and a refreshed `UniqueStagesCleared`.
				bool wasClearedBefore = true; 
				
				if(hasPreReq)
				{
					wasClearedBefore = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(setup.StageId);
					// Each qualifying clear overwrites the stored clear time with the current
					// server timestamp, so the value is the latest clear, not the first.
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared[setup.StageId] = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
					if(!wasClearedBefore)
					{
						if(GameGlobals.ActivateAnalytics)
						{
							GA.API.Design.NewEvent("First Clear:" + setup.StageId + ":" + setup.GameMode.ToString());
						}
						
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UniqueStagesCleared = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.Count;
					}
				}
				
				//servers records update same as client, except this, and gameEarnings update
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.StagesCleared++;
				if(setup.WorldType == WorldTypeEnum.MainCampaign)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AdvStagesCleared++;
				else if(setup.WorldType == WorldTypeEnum.Event)
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EventStagesCleared++;
				
				if(setup.GameMode == GameModeEnum.SinglePlayerPve)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.SPModeCleared++;
				}
				else if(setup.GameMode == GameModeEnum.Coop)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoopModeCleared++;
				}
				else if(setup.GameMode == GameModeEnum.Arena)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesWon++;
				}
				
				// Listeners run before `SaveGame` is cleared and the async save starts, so they
				// still see the in-progress save while they run.
				if(OnSubmitGameResultComplete != null) OnSubmitGameResultComplete();

				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalDataAsync();
				
				if(GameGlobals.ActivateAnalytics)
				{
					//for server computing avg power and total num of units
					if(setup.GameMode == GameModeEnum.SinglePlayerPve)
					{
						GA.API.Design.NewEvent("Complete SP:" + setup.StageId + ":" + (wasClearedBefore? "Farm" : "New"));
						Mixpanel.SendEvent ("Complete SP", new string[]{"Id", "IsFarming"}, new object[]{setup.StageId, wasClearedBefore});
					}
					else if(setup.GameMode == GameModeEnum.Coop)
					{
						GA.API.Design.NewEvent("Complete Coop:" + setup.StageId + ":" + (wasClearedBefore? "Farm" : "New"));
						Mixpanel.SendEvent ("Complete Coop", new string[]{"Id", "IsFarming"}, new object[]{setup.StageId, wasClearedBefore});
					}
				}
				return true;
			}
		});
	}
	
	/// <summary>
	/// Reports an abandoned stage. A null game instance id returns without sending or raising
	/// anything. It uses the keys `stageId` and `records`, where `CompleteGame` uses `stage` and
	/// `clientRecords`. The only effect on success is analytics, and no local user state changes.
	/// </summary>
	public void IncompleteGame(CoreGameSetup setup, CoreGameEarnings gameEarnings)
	{
		if(setup.GameInstanceId == null)
		{
			Debug.LogWarning("Trying to submit game wth invalid game instance id. Skipped submission.");
			return;
		}
		
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		
		Hashtable reqTable = new Hashtable(7);
		reqTable["mode"] = setup.GameMode.ToString();
		reqTable["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqTable["stageId"] = setup.StageId;
		reqTable["gameId"] = setup.GameInstanceId;
		reqTable["team"] = setup.Team1StartingUnits;
		reqTable["earnings"] = gameEarnings;
		reqTable["records"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated;
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqTable), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/stageQuit.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{	
				if(www.text.StartsWith("error:"))
				{
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				
				// The farm flag is taken from `StagesCleared` when the reply arrives.
				bool wasClearedBefore = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(setup.StageId);
				if(setup.GameMode == GameModeEnum.SinglePlayerPve)
				{
					GA.API.Design.NewEvent("Incomplete SP:" + setup.StageId + ":" + (wasClearedBefore? "Farm" : "New"));
					Mixpanel.SendEvent ("Incomplete SP", new string[]{"Id", "IsFarming"}, new object[]{setup.StageId, wasClearedBefore});
				}
				else if(setup.GameMode == GameModeEnum.Coop)
				{
					GA.API.Design.NewEvent("Incomplete Coop:" + setup.StageId + ":" + (wasClearedBefore? "Farm" : "New"));
					Mixpanel.SendEvent ("Incomplete Coop", new string[]{"Id", "IsFarming"}, new object[]{setup.StageId, wasClearedBefore});
				}
				return true;
			}
		});
	}
	#endregion
	/// <summary>
	/// Pull friend list from server.
	/// </summary>
	public void UpdateFriendList(Action<bool> onComplete = null)
	{
		if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendGetList.php");
		
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		form.AddField("iv", ivString);
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		
		string restAPI = GameGlobals.WebServerAddr + "/friendGetList.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendGetList.php: " + www.text);
				string strDataFriend = SolvaraAES.Instance.Decrypt(www.text, ivString);
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendGetList: " + strDataFriend);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends = JsonConvert.DeserializeObject<UserFriends>(strDataFriend);
				if(OnFriendDataChanged != null) OnFriendDataChanged();
				if(onComplete != null) onComplete(true);
				_friendDataPullTimeSinceStartup = (int)Time.realtimeSinceStartup;
				return true;
			}
		});
	}
	
	/// <summary>
	/// Looks up a user by name. Here the refusal check is the bare `error` prefix, so any reply
	/// beginning with those letters opens the dialog. The callback runs only for a decoded result.
	/// </summary>
	public void GetUserDetails(string name, Action<FriendData> onComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["userName"] = name;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/userSearchAsFriendData.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error"))
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					return true;
				}
				string strDataFriend = SolvaraAES.Instance.Decrypt(www.text, ivString);
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("userSearch.php: " + strDataFriend);
				FriendData data = JsonConvert.DeserializeObject<FriendData>(strDataFriend);
				if(onComplete != null) onComplete(data);
				return true;
			}
		});
	}
	
	/// <summary>
	/// Identifies the requester by `User.Name` rather than by id. On success the returned friend is
	/// appended to `PendingOtherApproval` and the plain callback runs. No `OnFriendDataChanged` is
	/// raised.
	/// </summary>
	public void FriendSearchAndAdd(string name, System.Action onComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["userName"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
		reqDict["friendName"] = name;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/friendSearchAndAdd.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error"))
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					return true;
				}
				
				string strDataFriend = SolvaraAES.Instance.Decrypt(www.text, ivString);
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendSearchAndAdd.php: " + strDataFriend);
				FriendData data = JsonConvert.DeserializeObject<FriendData>(strDataFriend);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Add(data);
				if(onComplete != null) onComplete();
				return true;
			}
		});
	}
	
	/// <summary>
	/// Creates a friend request from client to server.
	/// </summary>
	public void CreateFriendRequest(FriendData friendData, Action<bool, string> onComplete = null)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Add (friendData);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["friendId"] = friendData.MongoId;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/friendRequest.php";
		if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendRequest.php");
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Remove(friendData);
					if(onComplete != null) onComplete(false, www.text);
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log(www.text);
				if(OnFriendDataChanged != null) OnFriendDataChanged();
				if(onComplete != null) onComplete(true, null);
				return true;
			}
		});
	}
	
	/// <summary>
	/// Accepts the friend request from server.
	/// </summary>
	public void AcceptFriendRequest(FriendData friendData)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["friendId"] = friendData.MongoId;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/friendAccept.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (UnityEngine.Debug.isDebugBuild) Debug.Log("Accepting Friend Request: " + friendData.MongoId + ", " + www.text);
			
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					return true;
				}
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Remove(friendData);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Add(friendData);
				if(OnFriendDataChanged != null) OnFriendDataChanged();
				
				return true;
			}
		});
	}
	
	/// <summary>
	/// Cancel the outstanding friend request with specific friendID, from client request.
	/// </summary>
	public void RemoveFriendRelation(FriendData friendData)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["friendId"] = friendData.MongoId;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/friendRemove.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null);
					return true;
				}
				
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("Removing Friend Relation: " + friendData.MongoId + ", " + www.text);
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Remove (friendData);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Remove (friendData);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Remove (friendData);
				
				if(OnFriendDataChanged != null) OnFriendDataChanged();
				return true;
			}
		});
	}
	
	/// <summary>
	/// Writes the current server time into `LastOrbSendTime` before sending, keeping the old value
	/// in a local backup. A transport error or error reply restores the backup and reports false.
	/// Success replaces the time with the server's `SentTime` and sets orbs to `CurrentOrbs`.
	/// </summary>
	public void SendFriendOrb(FriendData friendData)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Dictionary<string, string> reqDict = new Dictionary<string, string>();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["friend"] = friendData.MongoId;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		int friendLastOrbSendTimeBackup = friendData.LastOrbSendTime;
		
		friendData.LastOrbSendTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;

		string restAPI = GameGlobals.WebServerAddr + "/friendSendOrbs.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				//revert friend data
				friendData.LastOrbSendTime = friendLastOrbSendTimeBackup;
				if(OnSendFriendOrbComplete != null) OnSendFriendOrbComplete(friendData, false, null);
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{
					//revert
					friendData.LastOrbSendTime = friendLastOrbSendTimeBackup;
					if(OnSendFriendOrbComplete != null) OnSendFriendOrbComplete(friendData, false, null);
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("Sent friend orb: " + friendData.MongoId + ", " + www.text);
				string resultText = SolvaraAES.Instance.Decrypt(www.text, ivString);
				SendFriendOrbReturnData returnData = JsonConvert.DeserializeObject<SendFriendOrbReturnData>(resultText);
				//update
				friendData.LastOrbSendTime = returnData.SentTime;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = returnData.CurrentOrbs;
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendOrbsTotalTimeSent++;
				if(OnSendFriendOrbComplete != null) OnSendFriendOrbComplete(friendData, true, returnData);
				// The mission counter in the bottom bar is refreshed only while
				// `AdventureMap.Reference` is set.
				if(AdventureMap.Reference != null)
				{
					MainMenuBtmBar.Instance.AdditionalUI.UpdateMissionCount();
				}
				return true;
			}
		});
	}
	
	
	/// <summary>
	/// Use referral code and request server for result. Callback OnUsePromoCodeComplete if success
	/// </summary>
	/// <param name="code">Code.</param>
	public void EnterReferralCode(string code)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["code"] = code;
		if (UnityEngine.Debug.isDebugBuild) Debug.Log("ReferralCodeSent: " + code);
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/accountClaimReferral.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.Log("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					if(OnUsePromoCodeComplete != null) OnUsePromoCodeComplete(false, null);
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountClaimReferral.php: " + www.text);
				string str = SolvaraAES.Instance.Decrypt(www.text, ivString);
				
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("accountClaimReferral.php: " + str);
				
				PromoCodeReturnData data = JsonConvert.DeserializeObject<PromoCodeReturnData>(str);
				
				if(data.Units != null && data.Units.Length > 0)
				{
					for(int i = 0; i < data.Units.Length; i++)
					{
						SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(data.Units[i]);
					}
				}
				
				if(data.Currencies != null)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace += data.Currencies.BoxSpace;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += data.Currencies.Coins;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += data.Currencies.Gems;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += data.Currencies.Orbs;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina += data.Currencies.Stamina;
				}
				
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralClaimed = true; //this value won't be use anywhere, just to be complete;
				
				if(OnUsePromoCodeComplete != null) 
					OnUsePromoCodeComplete(true, data);
				
				SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
				
				return true;
			}
		});
	}
	
	/// <summary>
	/// FBs the invite friends. Callback OnFacebookInviteComplete
	/// </summary>
	/// <param name="names">Names.</param>
	public void FBInviteFriends(string[] names)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["names"] = names;
		if (UnityEngine.Debug.isDebugBuild) Debug.Log("FBInviteFriends: " + names);
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/facebookInvite.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("facebookInvite.php: " + www.text);
				string str = string.Empty;

				try
				{
					str = SolvaraAES.Instance.Decrypt(www.text, ivString);
				}
				catch
				{
					if (UnityEngine.Debug.isDebugBuild) Debug.LogWarning("facebookInvite.php: " + www.text);
					if(OnFacebookInviteComplete != null) OnFacebookInviteComplete(false, null);
				}

				Debug.Log (www.text);
				Debug.Log (str);

				FacebookInviteReturnData data = null;

				try
				{
					data = JsonConvert.DeserializeObject<FacebookInviteReturnData>(str);
				}
				catch
				{
					if(OnFacebookInviteComplete != null) OnFacebookInviteComplete(false, null);
				}

				if(data != null)
				{
					if(data.Mail != null)
					{
						SolvaraMonoSingleton<MailService>.Instance.AddMail(data.Mail);
					}
					List<string> successfulNames = new List<string>(data.NewInvites != null ? data.NewInvites.Count : 0);
					if(data.NewInvites != null)
					{
						foreach(KeyValuePair<string, int> kvp in data.NewInvites)
						{					
							SolvaraMonoSingleton<PersistentDataController>.Instance.User.FbFriendInviteTimestamp[kvp.Key] = kvp.Value;
							successfulNames.Add(kvp.Key);
						}
					}
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalFriendsInvited += successfulNames.Count;
					if(OnFacebookInviteComplete != null)
					{
						OnFacebookInviteComplete(true, successfulNames.ToArray());
					}
					
				}
				else
				{
					if(OnFacebookInviteComplete != null) OnFacebookInviteComplete(false, null);
				}
				
				return true;
			}
		});
	}
	
	/// <summary>
	/// Sends the app friends' Facebook ids and passes the decoded `FriendData` array to the
	/// callback. Nothing local is updated with the result.
	/// </summary>
	public void GetFriendsLinkedToFacebook(string[] appFriendsFbIds, Action<FriendData[]> onComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["fbIds"] = appFriendsFbIds;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/friendSearchFbList.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		{
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("friendSearchFbList.php: " + www.text);
				string str = string.Empty;
				
				try 
				{
					str = SolvaraAES.Instance.Decrypt(www.text, ivString);
				}
				catch
				{
					if (UnityEngine.Debug.isDebugBuild) Debug.LogWarning("friendSearchFbList.php: " + www.text);
					if(OnFriendDataChanged != null) OnFriendDataChanged();
				}
				
				if(onComplete != null) onComplete(JsonConvert.DeserializeObject<FriendData[]>(str));
				return true;
			}
		});
	}
	
	/// <summary>
	/// Year and month come from the caller's `datetimeNow`, not from the server clock. The
	/// decrypted reply must parse as an integer: the month's collection count.
	/// </summary>
	public void CollectCalendarReward(string calendarId, DateTime datetimeNow, Action OnComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["year"] = datetimeNow.Year;
		reqDict["month"] = datetimeNow.Month;
		reqDict["calendarId"] = calendarId;
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/calendarClaim.php";
		if (UnityEngine.Debug.isDebugBuild) Debug.Log("calendarClaim.php");
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, false, delegate(WWW www) 
	    {
			if (UnityEngine.Debug.isDebugBuild) Debug.Log("calendarClaim.php: " + www.text);
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				
				string str = string.Empty;
				
				// The steps run in order inside one try. If `Int32.Parse` fails, for example on
				// `abc`, the collection timestamp has already been written, but the count, the
				// save, the mail refresh and `OnComplete` are skipped. A warning appears only in
				// debug builds.
				try 
				{
					str = SolvaraAES.Instance.Decrypt(www.text, ivString);
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp =  Utility.DateTimeToUnixTimestamp(datetimeNow);
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth =  Int32.Parse(str);
					SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
					SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
					if(OnComplete != null) OnComplete();

				}
				catch
				{
					if (UnityEngine.Debug.isDebugBuild) Debug.LogWarning("calendarClaim.php: " + www.text);
				}
				return true;
			}
		});
	}

	/// <summary>
	/// The duel counters are incremented before the request is sent, so they count every submission
	/// whatever its outcome. The whole `setup` object is serialised into the payload. This handler
	/// returns true even for transport errors.
	/// </summary>
	public void CompleteDuel(CoreGameSetup setup, bool isWin, bool isOpponentDc = false)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["wasMatchWon"] = isWin? 1 : 0;
		reqDict["wasOpponentDc"] = isOpponentDc? 1 : 0;
		reqDict["setup"] = setup;
		reqDict["mode"] = setup.GameMode.ToString();
		
		if (UnityEngine.Debug.isDebugBuild) Debug.Log(JsonConvert.SerializeObject(reqDict));
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		//update records
		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LiveDuelAttempted++;
		
		if(isWin)
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LiveDuelStagesWon++;
		
		string restAPI = GameGlobals.WebServerAddr + "/stageCompleteDuel.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, false, false, delegate(WWW www) 
	    {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return true;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("submit duel match " + www.text);
				
				// Duel analytics are sent only for arena mode and only when analytics are enabled.
				if(setup.GameMode == GameModeEnum.Arena && GameGlobals.ActivateAnalytics)
				{
					GA.API.Design.NewEvent("Complete Duel:" + (isWin? "Win" : "Lose"));
					Mixpanel.SendEvent ("Complete Duel", new string[]{"Win"}, new object[]{isWin});
					
				}
				return true;
			}
		});
	}
	
	/// <summary>
	/// Sends a block (1) or unblock (0) for the named user. No local state changes, and a transport
	/// error is also returned as true.
	/// </summary>
	public void ChatBlockUser(string userName, bool isBlock)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["userToBlock"] = userName;
		reqDict["isBlock"] = isBlock? 1 : 0;
		
		if (UnityEngine.Debug.isDebugBuild) Debug.Log(JsonConvert.SerializeObject(reqDict));
		
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/chatBlockUser.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
	    {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return true;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("chatBlockUser.php: " + www.text);
				return true;
			}
		});
	}

	/// <summary>
	/// On success, gems are set to the server's remaining count and the whole
	/// `LimitedDurationChapterStartTime` map is replaced by the server's. The callback runs with
	/// false on a transport error or error reply, and with true only when the reply deserialised to
	/// a non-null object.
	/// </summary>
	public void ResetChapterLimitedDuration(int worldId, int chapterId, Action<bool> onComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		Hashtable reqDict = new Hashtable();
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["worldId"] = worldId;
		reqDict["chapterId"] = chapterId;
		form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(reqDict), ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/resetChapterLimitedDuration.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                              {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				if(onComplete != null) onComplete(false);
				return false;
			}
			else
			{
				if(www.text.StartsWith("error:"))
				{	
					Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
					if(onComplete != null) onComplete(false);
					return true;
				}
				if (UnityEngine.Debug.isDebugBuild) Debug.Log("resetChapterLimitedDuration.php: " + www.text);
				string str = SolvaraAES.Instance.Decrypt(www.text, ivString);
				ResetChapterReturnObject result = JsonConvert.DeserializeObject<ResetChapterReturnObject>(str);

				if(result != null)
				{
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = result.GemsLeft;
					SolvaraMonoSingleton<PersistentDataController>.Instance.User.LimitedDurationChapterStartTime = result.LimitedDurationChapterStartTime;
					if(onComplete != null) onComplete(true);	
				}
				
				return true;
			}
		});
	}
	
	/// <summary>
	/// Checks for an error reply, then the plaintext `duplicate` marker, each reported with a fixed
	/// message. Otherwise the rename counts as done only when the decrypted reply equals the
	/// requested name exactly. Any other text is logged and no callback runs.
	/// </summary>
	public void RenameUsername(string name, Action<bool, string> onComplete)
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqDict = new Hashtable(4);
		reqDict["name"] = name;
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;

		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/accountRename.php";
		WWWUtility.DialogIfUnsucessfulJob(restAPI, form, true, true, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				if(onComplete != null) onComplete(false, "Something went wrong on our server.\nPlease contact customer support!");
				return true;
			}
			if(www.text.StartsWith("duplicate"))
			{
				Debug.LogWarning("Duplicate Username During Acct Creation Response:[" + www.text + "]!");
				if(onComplete != null) onComplete(false, "Sorry, that name is already in use!");
				return true;
			}
			
			string text = SolvaraAES.Instance.Decrypt(www.text, ivString);
			if(text.Equals(name))
			{
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name = name;
				
				// The gem-spend event is sent only when an earlier rename exists. The counter
				// starts at 0, so the first rename sends nothing and moves it to 1; the second
				// rename reports the spend.
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0 && GameGlobals.ActivateAnalytics)
				{
					GA.API.Business.NewEvent("ChangeUsername", "Gem", 100);
					Mixpanel.SendEvent ("UseGem", new string[]{"Type"}, new object[]{"ChangeUsername"});
				}
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges++;
				
				if(onComplete != null) onComplete(true, text);
				return true;
			}
			else
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + text + "]!");
				return true;
			}
		});
	}

	/// <summary>
	/// Sends a single user-id request and changes no local state; its handler only logs transport
	/// errors and error replies.
	/// </summary>
	public void StopAskForReview()
	{
		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqDict = new Hashtable(1);
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/stopAskForReview.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www) 
		                             {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return true;
			}
			return true;
		});
	}

	/// <summary>
	/// Each type is sent at most once per `User.Rainbow` contents. It is added to the set before
	/// the request goes out, so `Rainbow(2)` called twice sends one request. The type stays
	/// recorded locally whatever the server replies.
	/// </summary>
	public void Rainbow(int type)
	{
		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Rainbow.Contains(type))
		{
			return;
		}

		SolvaraMonoSingleton<PersistentDataController>.Instance.User.Rainbow.Add(type);

		WWWForm form = new WWWForm();
		
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
		
		Hashtable reqDict = new Hashtable(4);
		reqDict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
		reqDict["type"] = type;
		
		string serialisedData = JsonConvert.SerializeObject(reqDict);
		
		string ivString = SolvaraAES.Instance.GenerateEncryptionVectorString();
		form.AddField("data", SolvaraAES.Instance.Encrypt(serialisedData, ivString));
		form.AddField("iv", ivString);
		
		string restAPI = GameGlobals.WebServerAddr + "/rainbow.php";
		WWWUtility.RepeatIfUnsucessfulJob(restAPI, form, delegate(WWW www) 
		                                  {
			if (www.error != null)
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
				return false;
			}
			if(www.text.StartsWith("error:"))
			{
				Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
				return true;
			}
			return true;
		});
	}
}
