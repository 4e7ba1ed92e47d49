/*
 * Mission definitions and their progress. CurValue works out progress for most types by taking a
 * lifetime counter from the user records and subtracting a baseline stored in MissionParams[0].
 * Self-recording types, those with an enum value from 2000 to 9999, keep their own counter
 * instead; it is written through CurValueClientSet, which caps it at TargetValue and marks it as
 * changed. IsComplete, CurValueClamped and Description all read through CurValue. For
 * PlayerLevelReached, both progress and target are turned into levels through
 * UserProgress.CalculateCurLvlAndExp. JsonIgnore keeps the computed properties out of Newtonsoft
 * output.
 */
using UnityEngine;
using System.Text;
using Newtonsoft.Json;
using System;

[Serializable]
public class MissionData
{
	/// <summary>
	/// Maps the JSON "_id" key onto Id.
	/// </summary>
	[JsonProperty(PropertyName = "_id")]
	public int Id;
	public bool IsSpecial;
	public int SortPriority;
	public string Title;
	public string CustomDescription;
	public MissionType Type;
	public int TargetValue;
	/// <summary>
	/// MissionParams[0] holds the baseline counter value. It is read through Convert.ToInt32, so a
	/// boxed long or a numeric string from deserialization is accepted.
	/// </summary>
	public object[] MissionParams;
	public RewardData Reward;
	public bool Claimed;
	/// <summary>
	/// Only read back by CurValue for self-recording types, but the CurValue setter writes it for
	/// any type.
	/// </summary>
	private SecuredInt _curValue;
	/// <summary>
	/// Set to true when CurValueClientSet changes the stored value. In the code shown, only the
	/// IsUpdatedOnClient setter clears it.
	/// </summary>
	private bool _isUpdatedOnClient = false;

	/// <summary>
	/// Progress is the counter minus the baseline. For example, TotalUnitsCaptured 57 with
	/// MissionParams[0] of 50 gives 7. The raw result can go above TargetValue, or below zero if
	/// the baseline is larger than the counter; CurValueClamped bounds it for display.
	/// </summary>
	public int CurValue { 
		get {
			// Any exception gives 0, and the message is logged only in debug builds. This covers a
			// missing MissionParams entry, a value that can't be converted, or an absent record
			// object.
			try {
				switch(this.Type) 
				{ 
					case MissionType.EventTokenCollected: return PersistentDataController.Instance.User.Records.ServerUpdated.TotalEventTokensGained - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.CaptureUnit: 		return PersistentDataController.Reference.User.Records.ServerUpdated.TotalUnitsCaptured - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.ClearAnyAdventureStage: return PersistentDataController.Reference.User.Records.ServerUpdated.AdvStagesCleared - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.ClearAnyEventStage: return PersistentDataController.Reference.User.Records.ServerUpdated.EventStagesCleared - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.CompleteDailyMission: return PersistentDataController.Reference.User.Records.ServerUpdated.DailyMissionsClaimed - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.AttemptDuel: return PersistentDataController.Reference.User.Records.ServerUpdated.LiveDuelAttempted - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.WinDuel: return PersistentDataController.Reference.User.Records.ServerUpdated.LiveDuelStagesWon - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.EarnCoinsFromStage: return PersistentDataController.Reference.User.Records.ServerUpdated.CoinsFromStages - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.EarnGemFromStage: return PersistentDataController.Reference.User.Records.ServerUpdated.GemsFromStages - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.EvolveUnit: return PersistentDataController.Reference.User.Records.ServerUpdated.EvolveFusions - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.EvolveUnitRarity4: return PersistentDataController.Reference.User.Records.ServerUpdated.Rarity4UnitsEvolved - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.EvolveUnitRarity5: return PersistentDataController.Reference.User.Records.ServerUpdated.Rarity5UnitsEvolved - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.NumFusion: return PersistentDataController.Reference.User.Records.ServerUpdated.LevelUpFusions - Convert.ToInt32(this.MissionParams[0]);
					// KillEnemies is the only counter read from the ClientUpdated records rather
					// than ServerUpdated.
					case MissionType.KillEnemies: return PersistentDataController.Reference.User.Records.ClientUpdated.TotalUnitsDefeated - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.UseFriend: return PersistentDataController.Reference.User.Records.ServerUpdated.FriendsUsed - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.UseCoins: return PersistentDataController.Reference.User.Records.ServerUpdated.TotalCoinsUsed - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.UseStamina: return PersistentDataController.Reference.User.Records.ServerUpdated.TotalStaminaUsed - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.TotalSummons: return PersistentDataController.Reference.User.Records.ServerUpdated.TotalUnitsSummoned - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.FriendsInvited: return PersistentDataController.Reference.User.Records.ServerUpdated.TotalFriendsInvited - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.TimeSentFriendOrbs: return PersistentDataController.Reference.User.Records.ServerUpdated.FriendOrbsTotalTimeSent - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.AttemptArena: return PersistentDataController.Reference.User.Records.ServerUpdated.ArenaStagesAttempted - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.WinArena: return PersistentDataController.Reference.User.Records.ServerUpdated.ArenaStagesWon - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.ClearAnyBattleTowerStage: return PersistentDataController.Reference.User.Records.ServerUpdated.BattleTowerStagesCleared - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.AttemptAnyBattleTowerStage: return PersistentDataController.Reference.User.Records.ServerUpdated.BattleTowerStagesAttempted - Convert.ToInt32(this.MissionParams[0]);
					// Returns the player's current level worked out from total Exp, with no
					// baseline taken away.
					case MissionType.PlayerLevelReached:
					{ 
						int lvl=0, exp=0; 
						UserProgress.CalculateCurLvlAndExp(PersistentDataController.Reference.User.Progression.Exp, ref lvl, ref exp);
						return lvl;
					}
					case MissionType.GemsPurchasedCurMission: 		return PersistentDataController.Reference.User.Records.ServerUpdated.GemsPurchased - Convert.ToInt32(this.MissionParams[0]);
					// The lifetime variant ignores the baseline and counts every gem ever
					// purchased.
					case MissionType.GemsPurchasedLifetime: 		return PersistentDataController.Reference.User.Records.ServerUpdated.GemsPurchased;
					case MissionType.UseStranger: return PersistentDataController.Reference.User.Records.ServerUpdated.StrangersUsed - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.CoOpAttempted: return PersistentDataController.Reference.User.Records.ServerUpdated.CoopModeAttempted - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.CoOpCleared: return PersistentDataController.Reference.User.Records.ServerUpdated.CoopModeCleared - Convert.ToInt32(this.MissionParams[0]);
					case MissionType.ViewAd: return PersistentDataController.Reference.User.Records.ServerUpdated.MissionAdsViewed - Convert.ToInt32(this.MissionParams[0]);
					// Returns 1 only while server time is strictly between the start and end
					// timestamps. A time equal to either bound gives 0.
					case MissionType.Subscription: 
						if(GeneralService.Instance.TryGetServerTime > PersistentDataController.Instance.User.IAPRecords.StartSubscriptionTimestamp
							&& GeneralService.Instance.TryGetServerTime < PersistentDataController.Instance.User.IAPRecords.EndSubscriptionTimestamp)
						{
							return 1;
						}else{
							return 0;
						}
					// Self-recording types return their stored counter. Any other type without a
					// case logs an error and counts as 0.
					default: 
					{
						if (this.IsSelfRecordingMission){
							return _curValue.Value;
						}else{
							Debug.LogError("Calculations not coded for this mission: "+this.Type.ToString ());
							return 0;
						}
					}
					
				}
			}catch(Exception e) {
				if (Debug.isDebugBuild) Debug.LogError(e.Message);
				return 0;
			}
		} 
		// Stores the raw value directly, without the cap and changed flag that CurValueClientSet
		// applies. For computed types the stored value is never read back.
		set {
			_curValue.Value = value;
		}
	}
	[JsonIgnore]
	public int CurValueClientSet {
		get{ return CurValue; }
		set
		{
			if (IsSelfRecordingMission)
			{  
				if (_curValue.Value == value)
					return;
				
				if (value > this.TargetValue)
					value = this.TargetValue;
				
				_curValue.Value = value;
				_isUpdatedOnClient = true;
			}
			else
			{  
				if (Debug.isDebugBuild)
					Debug.LogError("Do not set values for non self recording missions");
			}
		}
	}

	[JsonIgnore]
	public int CurValueClamped
	{ 
		// Bounds progress to 0..TargetValue. With target 10, a CurValue of 12 shows 10 and -3
		// shows 0. The upper bound is the raw TargetValue, not TargetValueParsed.
		get{ return Mathf.Clamp(this.CurValue, 0, this.TargetValue); }
	}
	
	[JsonIgnore]
	public int TargetValueParsed
	{ 
		get{ 
			switch (this.Type) {
			case MissionType.PlayerLevelReached:
				int lvl = 0, exp = 0;
				UserProgress.CalculateCurLvlAndExp (this.TargetValue, ref lvl, ref exp);
				return lvl;
			} 
			return this.TargetValue; 
		}
		set{ this.TargetValue = value; }
	}
	
	[JsonIgnore]
	public bool IsUpdatedOnClient
	{ 
		get{ return _isUpdatedOnClient; }
		set{ _isUpdatedOnClient = value; }
	}
	
	[JsonIgnore]
	public bool IsSelfRecordingMission
	{ 
		// Enum integer values from 2000 up to, but not including, 10000 count as self-recording.
		get{ return (int)this.Type >= 2000 && (int)this.Type < 10000; }
	}

	[JsonIgnore]
	public bool IsComplete
	{
		// Compares against the parsed target, so level missions compare a level with a level
		// rather than with raw exp.
		get{ return this.CurValue >= this.TargetValueParsed; }
	}

	[JsonIgnore]
	public string Description {
		get {
			// A non-empty custom description wins. Null or an empty string falls through to the
			// generated text.
			if (this.CustomDescription != null && !this.CustomDescription.Equals(string.Empty)) 
			{
				return this.CustomDescription + " (" + this.CurValueClamped + "/" + this.TargetValueParsed + ")";
			}
			else
			{
				// Generated text uses the raw TargetValue, except PlayerLevelReached, which shows
				// the parsed level. Unknown types log a warning and return an empty string with no
				// progress suffix.
				StringBuilder desc = new StringBuilder(16);
				switch (this.Type) 
				{ 
					case MissionType.EventTokenCollected: desc.Append("Collect "+this.TargetValue+ " Event Token"); break;
					case MissionType.CaptureUnit: desc.Append("Capture "+this.TargetValue+ " Units from Stages"); break;
					case MissionType.ClearAnyAdventureStage: desc.Append("Clear "+TargetValue+ " Adventure Stages"); break;
					case MissionType.ClearAnyEventStage: desc.Append("Clear "+TargetValue+ " Event Stages"); break;
					case MissionType.CompleteDailyMission: desc.Append("Complete "+TargetValue+" Daily Missions"); break;
					case MissionType.AttemptDuel: desc.Append("Attempt "+TargetValue+ " Live Duels"); break;
					case MissionType.WinDuel: desc.Append("Win "+TargetValue+ " Live Duels"); break;
					case MissionType.EarnCoinsFromStage: desc.Append("Earn "+TargetValue+" Coins from Stages"); break;
					case MissionType.EarnGemFromStage: desc.Append("Earn "+TargetValue+ " Gems from Stages"); break;
					case MissionType.EvolveUnit: desc.Append("Evolve "+TargetValue+ " Spheres"); break;
					case MissionType.EvolveUnitRarity4: desc.Append("Evolve "+TargetValue+(TargetValue>1?" Spheres":" Sphere")+" to 4 Stars"); break;
					case MissionType.EvolveUnitRarity5: desc.Append("Evolve "+TargetValue+(TargetValue>1?" Spheres":" Sphere")+" to 5 Stars"); break;
					case MissionType.NumFusion: desc.Append("Perform "+TargetValue+" Sphere Fusions"); break;
					case MissionType.KillEnemies: desc.Append("Vanquish "+TargetValue+" Enemies"); break;
					case MissionType.UseFriend: desc.Append("Bring "+TargetValue+" friends to Battle"); break;
					case MissionType.UseCoins: desc.Append("Spend "+TargetValue+" Coins"); break;
					case MissionType.UseOrbs: desc.Append("Spend "+TargetValue+" Orbs"); break;
					case MissionType.UseGems: desc.Append("Spend "+TargetValue+" Gems"); break;
					case MissionType.UseStamina: desc.Append("Spend "+TargetValue+" Stamina"); break;
					case MissionType.PlayerLevelReached: desc.Append("Clear stages and obtain experience to reach level "+this.TargetValueParsed); break;
					case MissionType.TotalSummons: desc.Append("Summon "+TargetValue+ " monsters"); break;
					case MissionType.FriendsInvited: desc.Append("Invite "+TargetValue+" Facebook friends"); break;
					case MissionType.TimeSentFriendOrbs: desc.Append("Send "+TargetValue+" friends Orbs"); break;
					case MissionType.GemsPurchasedCurMission:
					case MissionType.GemsPurchasedLifetime:
						desc.Append("Purchase "+TargetValue+" gems from shop"); break;
					case MissionType.UseStranger: desc.Append("Bring "+TargetValue+" strangers to battle"); break;
					case MissionType.Subscription:
						desc.Append("Purchase a 30 Day subscription from the shop"); break;
					case MissionType.AttemptArena: desc.Append("Attempt "+TargetValue+ " Arena matches"); break;
					case MissionType.WinArena: desc.Append("Win "+TargetValue+ " Arena matches"); break;
					case MissionType.ClearAnyBattleTowerStage: desc.Append("Clear "+TargetValue+" Battle Tower "+(TargetValue>1?"Stages":"Stage")); break;
					case MissionType.AttemptAnyBattleTowerStage: desc.Append("Attempt "+TargetValue+" Battle Tower "+(TargetValue>1?"Stages":"Stage")); break;
					case MissionType.CoOpAttempted: desc.Append("Attempt "+TargetValue+ " Co-op Mode"); break;
					case MissionType.CoOpCleared: desc.Append("Clear "+TargetValue+" Co-Op Mode"); break;
					case MissionType.ViewAd: desc.Append("View "+TargetValue+" Video Ads"); break;
					default: 
						Debug.LogWarning("Missing mission text! "+this.Type.ToString()); 
						return string.Empty;
				} 
				// Adds clamped progress over the parsed target, e.g. "Win 5 Live Duels (3/5)".
				desc.Append(" ("+CurValueClamped+"/"+TargetValueParsed+")");
				return desc.ToString();
			}
		}
	}
}
