using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class UserData
{
	public UserCurrencies Currencies = new UserCurrencies();

	public string EventTokenSprite = string.Empty;

	public UserProgress Progression = new UserProgress();

	public UserRecords Records = new UserRecords();

	public string[][] TeamData = new string[][]
	{
		new string[4],
		new string[4],
		new string[4]
	};

	public List<UserUnitData> Units = new List<UserUnitData>();

	public UserFriends Friends = new UserFriends();

	public List<FriendData> Strangers = new List<FriendData>();

	public List<string> LockedUnits = new List<string>();

	public List<MailData> Mail = new List<MailData>();

	public List<MissionData> DailyMissions = new List<MissionData>();

	public List<MissionData> LifetimeMissions = new List<MissionData>();

	public List<EventMissionData> EventMissions = new List<EventMissionData>();

	public int LastPlayedWorld = 1;

	public int LastPlayedChapter = 1;

	public string ReferralId = "0";

	public bool DisplayPromoCodeNode = true;

	public int MaxChatChannel = 10;

	// Fb friends timestamp of last send invite.
	public Dictionary<string, int> FbFriendInviteTimestamp = new Dictionary<string, int>();

	public Dictionary<string, int> LimitedDurationChapterStartTime = new Dictionary<string, int>();

	public IAPRecords IAPRecords = new IAPRecords();

	public CalendarRecords CalendarRecords = new CalendarRecords();

	public List<int> Rainbow = new List<int>();

	public Dictionary<string, int> Shards = new Dictionary<string, int>();

	public Dictionary<string, ValorShopPurchaseRecord> ValorShopPurchases = new Dictionary<string, ValorShopPurchaseRecord>();

	private string _promoCodeString;


	[JsonProperty(PropertyName = "_id")]
	public string MongoId;

	public string Name;

	//records the number of changes user has performed to change their name
	public int TotalNameChanges;

	public string FacebookId;

	public int GoPlayId;

	public Language PreferredLanguage;

	public UserUnitData LeaderUnit;

	public int ActiveTeamIndex;

	public int FriendLimit;

	public BattleTowerData BattleTower;

	public int ConsecDaysLoggedIn;

	public int LastLoginTime;

	public int ReferralCount;

	public bool ReferralClaimed;

	public bool DisableDuel;
	public bool DisableBattleTower;
	public int DisableChatTillTime;

	public int ArenaVictoryAura;
	public int ArenaVictoryAuraExpiry;

	public int RestartVersion;
	public bool StopAskForReview;

	public int CreationTime;

	public string NameForTranslation
	{
		get
		{
			if (PersistentDataController.Instance.User.PreferredLanguage == Language.English)
			{
				return this.Name;
			}
			return string.Concat(new string[]
			{
				"@",
				this.Name,
				"@"
			});
		}
	}

	/// <summary>
	/// Looks for the recent available data reward page for the local user
	/// </summary>
	public CalendarData FindCalendarRewards()
	{
		CalendarData result = null;
		DateTime dateTime = Utility.UnixTimestampToDateTime(
			GeneralService.Instance.TryGetServerTime);
		string text = dateTime.Year + "-" + dateTime.Month;
		for (int i = 0; i < this.CalendarRecords.CalendarRewards.Length; i++)
		{
			if (this.CalendarRecords.CalendarRewards[i].Id.Equals(text))
			{
				result = this.CalendarRecords.CalendarRewards[i];
				break;
			}
			if (this.CalendarRecords.CalendarRewards[i].Id.Equals("0-0"))
			{
				result = this.CalendarRecords.CalendarRewards[i];
			}
		}
		return result;
	}

	/// <summary>
	/// Returns true if specified unit is in any of user's teams
	/// </summary>
	public bool IsUnitInTeam(UserUnitData unit)
	{
		for (int i = 0; i < 3; i++)
		{
			if (this.IsUnitInTeam(unit, i))
			{
				return true;
			}
		}
		return false;
	}

	public bool IsLeaderUnit(UserUnitData unit)
	{
		return this.LeaderUnit != null && string.Compare(LeaderUnit.MongoId, unit.MongoId,
			StringComparison.OrdinalIgnoreCase) == 0;
	}

	/// <summary>
	/// Returns true if specified unit is in specified team
	/// </summary>
	public bool IsUnitInTeam(UserUnitData unit, int teamIdx)
	{
		for (int i = 0; i < 4; i++)
		{
            if (PersistentDataController.Instance.User.TeamData[teamIdx][i] != null && string.Compare(
                PersistentDataController.Instance.User.TeamData[teamIdx][i],
                unit.MongoId, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true and outputs slot the specified unit is in, returns false if unit is not in any team.
	/// </summary>
	public bool GetUnitTeamSlot(UserUnitData unit, out int teamIdx, out int slotIdx)
	{
		teamIdx = 0;
		slotIdx = 0;

		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				if (this.GetTeamSlot(i, j) == unit)
				{
					teamIdx = i;
					slotIdx = j;
					return true;
				}
			}
		}
		return false;
	}

	public UserUnitData[] GetTeam(int team)
	{
		UserUnitData[] array = new UserUnitData[4];
		for (int i = 0; i < array.Length; i++)
		{
			array[i] = this.GetTeamSlot(team, i);
		}
		return array;
	}

	public UserUnitData GetTeamSlot(int team, int slot)
	{
        string unitId = PersistentDataController.Instance.User.TeamData[team][slot];
		return (unitId == null) ? null : this.GetUnitById(unitId);
	}

	public UserUnitData GetUnitById(string unitId)
	{
		for (int i = 0; i < this.Units.Count; i++)
		{
			if (string.Compare(Units[i].MongoId, unitId, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return this.Units[i];
			}
		}
		return null;
	}

	public UserUnitData[] GetUnitsByUnitNum(int unitNum)
	{
		List<UserUnitData> list = new List<UserUnitData>(5);
		for (int i = 0; i < this.Units.Count; i++)
		{
			if (Units[i].UnitNum == unitNum)
			{
				list.Add(Units[i]);
			}
		}
		return list.ToArray();
	}

	public int GetTeamMaxCost()
	{
		return CalculateTeamCost(Progression.CalculateCurLvl());
	}

	public static int CalculateTeamCost(int lvl)
	{
		return (int)UnityEngine.Mathf.Lerp(30f, 100f, (float)lvl / 100f);
	}

	public void SortUnits(InventoryFilterEnum filter)
	{
        PersistentDataController.Instance.UserPref.InventoryFilter = filter;
		this.SortUnits();
	}

	public void SortUnits()
	{
		switch (PersistentDataController.Instance.UserPref.InventoryFilter)
		{
		case InventoryFilterEnum.ATK:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByAtk);
			break;
		case InventoryFilterEnum.COST:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByCost);
			break;
		case InventoryFilterEnum.ELEM:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByElement);
			break;
		case InventoryFilterEnum.HP:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByHp);
			break;
		case InventoryFilterEnum.LVL:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByLvl);
			break;
		case InventoryFilterEnum.RARE:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByRarity);
			break;
		case InventoryFilterEnum.REC:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByRec);
			break;
		case InventoryFilterEnum.SPD:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsBySpd);
			break;
		case InventoryFilterEnum.TIME:
            PersistentDataController.Instance.User.Units.Sort(SortUnitsByTime);
			break;
		}
	}

	private int SortUnitsByTime(UserUnitData x, UserUnitData y)
	{
		return x.MongoId.CompareTo(y.MongoId);
	}

	private int SortUnitsByLvl(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int num = x.CalculateCurLvl(localGameUnitData.ExpCurve, localGameUnitData.MaxLvl);
		UnitData localGameUnitData2 = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num2 = y.CalculateCurLvl(localGameUnitData2.ExpCurve, localGameUnitData2.MaxLvl);
		int num3 = num2.CompareTo(num);
		
        if (num3 == 0)
        {
		    return this.SortUnitsByTime(x, y);
        }
		
        return num3;
	}

	private int SortUnitsByHp(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int num = x.CalculateCurLvl(localGameUnitData.ExpCurve, localGameUnitData.MaxLvl);
		int num2 = Mathf.FloorToInt((float)(localGameUnitData.HPBase + localGameUnitData.HPGain *
			(num - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, x.AttrType));
		UnitData localGameUnitData2 =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num3 = y.CalculateCurLvl(localGameUnitData2.ExpCurve, localGameUnitData2.MaxLvl);
		int num4 = Mathf.FloorToInt((float)(localGameUnitData2.HPBase + localGameUnitData2.HPGain *
			(num3 - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, y.AttrType));
		int num5 = num4.CompareTo(num2);
		if (num5 == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num5;
	}

	private int SortUnitsByAtk(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int num = x.CalculateCurLvl(localGameUnitData.ExpCurve, localGameUnitData.MaxLvl);
		int num2 = Mathf.FloorToInt((float)(localGameUnitData.AtkBase + localGameUnitData.AtkGain *
			(num - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, x.AttrType));
		UnitData localGameUnitData2 =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num3 = y.CalculateCurLvl(localGameUnitData2.ExpCurve, localGameUnitData2.MaxLvl);
		int num4 = Mathf.FloorToInt((float)(localGameUnitData2.AtkBase + localGameUnitData2.AtkGain *
			(num3 - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, y.AttrType));
		int num5 = num4.CompareTo(num2);
		if (num5 == 0)
		{
			return SortUnitsByTime(x, y);
		}
		return num5;
	}

	private int SortUnitsBySpd(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int num = x.CalculateCurLvl(localGameUnitData.ExpCurve, localGameUnitData.MaxLvl);
		int num2 = Mathf.FloorToInt((float)(localGameUnitData.SpdBase + localGameUnitData.SpdGain *
			(num - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, x.AttrType));
		UnitData localGameUnitData2 = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
        int num3 = y.CalculateCurLvl(localGameUnitData2.ExpCurve, localGameUnitData2.MaxLvl);
        int num4 = Mathf.FloorToInt((float)(localGameUnitData2.SpdBase + localGameUnitData2.SpdGain *
			(num3 - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, y.AttrType));
		int num5 = num4.CompareTo(num2);
		if (num5 == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num5;
	}

	private int SortUnitsByRec(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        int num = x.CalculateCurLvl(localGameUnitData.ExpCurve, localGameUnitData.MaxLvl);
        int num2 = Mathf.FloorToInt((float)(localGameUnitData.RecBase + localGameUnitData.RecGain *
			(num - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, x.AttrType));
        UnitData localGameUnitData2 =
            UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num3 = y.CalculateCurLvl(localGameUnitData2.ExpCurve, localGameUnitData2.MaxLvl);
        int num4 = Mathf.FloorToInt((float)(localGameUnitData2.RecBase + localGameUnitData2.RecGain *
			(num3 - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, y.AttrType));
		int num5 = num4.CompareTo(num2);
		if (num5 == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num5;
	}

	private int SortUnitsByCost(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData localGameUnitData2 =
            UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num = localGameUnitData2.Cost.CompareTo(localGameUnitData.Cost);
		if (num == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num;
	}

	private int SortUnitsByRarity(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData localGameUnitData2 =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num = localGameUnitData2.Rarity.CompareTo(localGameUnitData.Rarity);
		if (num == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num;
	}

	private int SortUnitsByElement(UserUnitData x, UserUnitData y)
	{
		UnitData localGameUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData localGameUnitData2 = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int num = localGameUnitData.Elem.CompareTo(localGameUnitData2.Elem);
		if (num == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return num;
	}

	public string GeneratePromoCode()
	{
		if (this._promoCodeString != null)
		{
			return this._promoCodeString;
		}
		ulong num = ulong.Parse(PersistentDataController.Instance.User.ReferralId);
		this._promoCodeString = "A" + Base36Encoder.Base36Encode(num) + Base36Encoder.Hash(num);
		return this._promoCodeString;
	}
}
