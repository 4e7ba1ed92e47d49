/*
 * Holds a player's saved account state as plain public fields, mapped to JSON by Newtonsoft (the
 * record and each unit store their id under the key "_id"), and adds lookups over that state.
 * Teams are stored only as unit id strings in TeamData. GetTeam, GetTeamSlot and GetUnitTeamSlot
 * turn those ids back into UserUnitData objects through GetUnitById's case-insensitive scan of
 * Units. Several members read PersistentDataController.Instance.User and its UserPref instead of
 * this instance, so they act on whatever record that singleton holds. Sorting first stores the
 * chosen filter in the preferences, then reorders the Units list in place with one comparer, using
 * static unit data from UnitDataService.
 */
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

	/// <summary>
	/// Three teams of four slots each, holding unit MongoIds, where a null slot is empty. The loops
	/// below hard-code the bounds 3 and 4, so resizing this array means changing them as well.
	/// </summary>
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

	/// <summary>
	/// Kept as a decimal string because GeneratePromoCode parses it with ulong.Parse; a non-numeric
	/// value throws there.
	/// </summary>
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

	/// <summary>
	/// Cache for GeneratePromoCode; it is null until the first call and is never cleared
	/// afterwards.
	/// </summary>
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
			return "@" + this.Name + "@";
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
		// The month id is the year and month joined by a dash with no zero padding, so the third
		// month of year Y gives "Y-3". Ids in CalendarRewards must use the same form to match.
		string monthId = dateTime.Year + "-" + dateTime.Month;
		for (int i = 0; i < this.CalendarRecords.CalendarRewards.Length; i++)
		{
			if (this.CalendarRecords.CalendarRewards[i].Id.Equals(monthId))
			{
				result = this.CalendarRecords.CalendarRewards[i];
				break;
			}
			// An entry with id "0-0" is the fallback. It is remembered, but the loop keeps
			// scanning, so an exact month match found later still wins. Among several "0-0"
			// entries, the last one seen before any match is kept. With neither kind of entry, the
			// result stays null.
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
		// Checks teams 0 to 2 through the per-team overload and stops at the first hit.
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
		// False when there is no leader. Otherwise it compares ids ignoring case, so the two
		// objects need not be the same instance.
		return this.LeaderUnit != null && string.Compare(LeaderUnit.MongoId, unit.MongoId,
			StringComparison.OrdinalIgnoreCase) == 0;
	}

	/// <summary>
	/// Returns true if specified unit is in specified team
	/// </summary>
	public bool IsUnitInTeam(UserUnitData unit, int teamIdx)
	{
		// Compares each of the four slot ids with unit.MongoId ignoring case; teamIdx must be 0 to
		// 2 or the array index throws.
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
		// Both outs stay 0 when nothing is found, which is also a valid slot, so callers must
		// check the return value.
		teamIdx = 0;
		slotIdx = 0;

		for (int i = 0; i < 3; i++)
		{
			for (int j = 0; j < 4; j++)
			{
				// Matches by reference, not by id. The slot object comes from Units, so a Clone or
				// a separately loaded copy of the same unit is not found here, unlike with
				// IsUnitInTeam.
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
		// Always returns four entries; a slot is null when it is empty or when its id is not in
		// Units.
		UserUnitData[] units = new UserUnitData[4];
		for (int i = 0; i < units.Length; i++)
		{
			units[i] = this.GetTeamSlot(team, i);
		}
		return units;
	}

	public UserUnitData GetTeamSlot(int team, int slot)
	{
        string unitId = PersistentDataController.Instance.User.TeamData[team][slot];
		return (unitId == null) ? null : this.GetUnitById(unitId);
	}

	public UserUnitData GetUnitById(string unitId)
	{
		// Linear scan that returns the first unit whose id matches ignoring case, or null if none
		// does.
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
		// Several owned units can share one UnitNum, and the result is an empty array when none
		// match.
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
		// Mathf.Lerp clamps its factor to 0..1, so the cost runs from 30 at level 0 to 100 at
		// level 100 and above. The cast truncates, so level 1 gives 30.7, returned as 30, and
		// level 50 gives 65.
		return (int)UnityEngine.Mathf.Lerp(30f, 100f, (float)lvl / 100f);
	}

	public void SortUnits(InventoryFilterEnum filter)
	{
        // The filter is stored in the preferences first because the parameterless overload reads
        // it from there.
        PersistentDataController.Instance.UserPref.InventoryFilter = filter;
		this.SortUnits();
	}

	public void SortUnits()
	{
		// Sorts the singleton user's Units list in place; a filter value with no case here leaves
		// the order unchanged.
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
		// Tie-breaker for every other comparer: ascending by the whole MongoId string through
		// string.CompareTo, not by the parsed TimeStamp.
		return x.MongoId.CompareTo(y.MongoId);
	}

	private int SortUnitsByLvl(UserUnitData x, UserUnitData y)
	{
		// Orders higher level first (y compared with x). Levels are recomputed from Exp on every
		// comparison, each one with a UnitDataService lookup.
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
		UnitData yUnitData = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
		int ordering = yLvl.CompareTo(xLvl);
		
        if (ordering == 0)
        {
		    return this.SortUnitsByTime(x, y);
        }
		
        return ordering;
	}

	private int SortUnitsByHp(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
		// Stat = floor((HPBase + HPGain × (level − 1)) × type multiplier). For example, base 100,
		// gain 10, level 5 and multiplier 1 give 140. Highest first, ties broken by id.
		int xHp = Mathf.FloorToInt((float)(xUnitData.HPBase + xUnitData.HPGain *
			(xLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, x.AttrType));
		UnitData yUnitData =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
		int yHp = Mathf.FloorToInt((float)(yUnitData.HPBase + yUnitData.HPGain *
			(yLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, y.AttrType));
		int ordering = yHp.CompareTo(xHp);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsByAtk(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
		// Same formula and descending order as the HP comparer, using the ATK fields and the ATK
		// multiplier.
		int xAtk = Mathf.FloorToInt((float)(xUnitData.AtkBase + xUnitData.AtkGain *
			(xLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, x.AttrType));
		UnitData yUnitData =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
		int yAtk = Mathf.FloorToInt((float)(yUnitData.AtkBase + yUnitData.AtkGain *
			(yLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, y.AttrType));
		int ordering = yAtk.CompareTo(xAtk);
		if (ordering == 0)
		{
			return SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsBySpd(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
		int xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
		// Same stat formula with the SPD fields; highest first.
		int xSpd = Mathf.FloorToInt((float)(xUnitData.SpdBase + xUnitData.SpdGain *
			(xLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, x.AttrType));
		UnitData yUnitData = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
        int yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        int ySpd = Mathf.FloorToInt((float)(yUnitData.SpdBase + yUnitData.SpdGain *
			(yLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, y.AttrType));
		int ordering = ySpd.CompareTo(xSpd);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsByRec(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        int xLvl = x.CalculateCurLvl(xUnitData.ExpCurve, xUnitData.MaxLvl);
        // Same stat formula with the REC fields; highest first.
        int xRec = Mathf.FloorToInt((float)(xUnitData.RecBase + xUnitData.RecGain *
			(xLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, x.AttrType));
        UnitData yUnitData =
            UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		int yLvl = y.CalculateCurLvl(yUnitData.ExpCurve, yUnitData.MaxLvl);
        int yRec = Mathf.FloorToInt((float)(yUnitData.RecBase + yUnitData.RecGain *
			(yLvl - 1)) * UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, y.AttrType));
		int ordering = yRec.CompareTo(xRec);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsByCost(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData yUnitData =
            UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		// Cost comes straight from static unit data, not from the owned unit's level; higher cost
		// first.
		int ordering = yUnitData.Cost.CompareTo(xUnitData.Cost);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsByRarity(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData yUnitData =
			UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		// Higher rarity first, ties broken by id.
		int ordering = yUnitData.Rarity.CompareTo(xUnitData.Rarity);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	private int SortUnitsByElement(UserUnitData x, UserUnitData y)
	{
		UnitData xUnitData = UnitDataService.Instance.GetLocalGameUnitData(x.UnitNum);
        UnitData yUnitData = UnitDataService.Instance.GetLocalGameUnitData(y.UnitNum);
		// Unlike the other comparers, this one is ascending: x is compared with y, so the lowest
		// Elem value comes first.
		int ordering = xUnitData.Elem.CompareTo(yUnitData.Elem);
		if (ordering == 0)
		{
			return this.SortUnitsByTime(x, y);
		}
		return ordering;
	}

	public string GeneratePromoCode()
	{
		// Returned from the cache once built, so later changes to ReferralId do not alter the code
		// for this instance.
		if (this._promoCodeString != null)
		{
			return this._promoCodeString;
		}
		ulong referralId = ulong.Parse(PersistentDataController.Instance.User.ReferralId);
		// The code is the letter A, then the referral id in base 36, then Base36Encoder.Hash of
		// the same id.
		this._promoCodeString = "A" + Base36Encoder.Base36Encode(referralId) + Base36Encoder.Hash(referralId);
		return this._promoCodeString;
	}
}
