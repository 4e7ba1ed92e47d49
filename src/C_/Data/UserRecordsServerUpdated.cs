/*
 * Lifetime counters updated by the server. They cover skill levels; stage attempts and clears by
 * mode; login streaks; currency gained and spent by source; units captured, summoned, evolved and
 * fused by element and rarity; and social activity. MissionData.CurValue reads many of these and
 * subtracts a stored baseline to get per-mission progress. UnitsOwnedBefore is a sorted list of
 * unit numbers maintained by AddUnitsOwnBeforeIfNotExist.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class UserRecordsServerUpdated 
{
	public int ActiveSkillLevelsGained;
	public int FriendSkillLevelsGained;
	public int PassiveSkillLevelsGained;  
	
	public int UniqueStagesCleared;
	public int StagesAttempted; 
	public int StagesCleared;
	public int AdvStagesAttempted;
	public int AdvStagesCleared;
	public int EventStagesAttempted;
	public int EventStagesCleared;
	
	public int ArenaStagesAttempted;        
	public int ArenaStagesWon;
	public int LiveDuelAttempted;
	public int LiveDuelStagesWon;
	public int PvpStagesAttempted;
	public int PvpStagesWon;

	public int SPModeAttempted;
	public int SPModeCleared;
	public int CoopModeAttempted;
	public int CoopModeCleared;

	public int BattleTowerStagesAttempted;
	public int BattleTowerStagesCleared;
	public int BattleTowerCoOpHelp;

	public int LargestConsecLoginStreak;
	public int UniqueDaysLoggedIn;
	
	public int TotalCoinsGained; 
	public int CoinsFromStages;
	public int CoinsFromSellingUnits;
	public int CoinsFromMail;
	public int CoinsFromMissions;
	public int CoinsFromPurchases;
	public int CoinsFromValorShop;
	public int CoinsFromBattleTower;
	public int TotalCoinsUsed;
	public int CoinsUsedToLevelUnits;
	public int CoinsUsedToEvolveUnits;
	
	public int TotalOrbsGained;
	public int OrbsFromStages;
	public int OrbsFromPeerUsage;
	public int OrbsFromMissions;
	public int OrbsFromMail;
	public int OrbsFromValorShop;
	public int OrbsFromBattleTower;
	public int TotalArenaTicketsGained;
	public int ArenaTicketsBattleTower;
	public int ArenaTicketsFromMail;
	public int TotalOrbsUsed;
	public int OrbsUsedToSummonUnits;
	
	public int TotalGemsGained;
	public int GemsFromStages;
	public int GemsFromMail;
	/// <summary>
	/// GemsPurchased feeds both gem purchase mission types. The per-mission type subtracts a
	/// baseline, while the lifetime type uses the counter as it stands.
	/// </summary>
	public int GemsPurchased;
	public int GemsFromMissions;
	public int GemsFromValorShop;
	public int GemsFromBattleTower;
	public int TotalGemsUsed;
	public int GemsUsedToSummonUnits;
	public int GemsUsedToExpandInventory;
	public int GemsUsedToExpandFriendsList;
	public int GemsUsedToRefreshStamina;
	public int GemsUsedToRetryStages;
	public int GemsUsedToRefreshArenaTickets;
	public int GemsUsedToRefreshEventDuration;
	
	/// <summary>
	/// TotalEventTokensGained is the source for EventTokenCollected mission progress.
	/// </summary>
	public int TotalEventTokensGained;
	public int TotalEventTokensUsed;
	
	public int TotalStaminaUsed;
	
	public int UniqueUnitsOwned;  
	/// <summary>
	/// Must stay sorted in ascending order, because AddUnitsOwnBeforeIfNotExist finds entries with
	/// BinarySearch. Adding entries any other way without sorting makes those lookups unreliable.
	/// </summary>
	public List<int> UnitsOwnedBefore = new List<int>();  
	public int TotalUnitsEverOwned;
	public int TotalUnitsCaptured;
	public int FireUnitsCaptured;
	public int WaterUnitsCaptured;
	public int GrassUnitsCaptured;
	public int LightUnitsCaptured;
	public int DarkUnitsCaptured;
	public int Rarity1UnitsCaptured;
	public int Rarity2UnitsCaptured;
	public int Rarity3UnitsCaptured;
	public int Rarity4UnitsCaptured;
	public int Rarity5UnitsCaptured; 
	public int Rarity6UnitsCaptured; 
	
	public int TotalUnitsSummoned;
	public int FireUnitsSummoned;
	public int WaterUnitsSummoned;
	public int GrassUnitsSummoned;
	public int LightUnitsSummoned;
	public int DarkUnitsSummoned;
	public int Rarity1UnitsSummoned;
	public int Rarity2UnitsSummoned;
	public int Rarity3UnitsSummoned;
	public int Rarity4UnitsSummoned;
	public int Rarity5UnitsSummoned; 
	public int Rarity6UnitsSummoned;
	
	public int UnitsFusedForEvolution;
	public int EvolveFusions;
	public int Rarity2UnitsEvolved;
	public int Rarity3UnitsEvolved;
	public int Rarity4UnitsEvolved;
	public int Rarity5UnitsEvolved;
	public int Rarity6UnitsEvolved;
	
	public int UnitsFusedForLeveling;
	public int LevelUpFusions;
	public int LevelUp1p5Successes;
	public int LevelUp2p0Successes;
	public int LevelUp3p0Successes;
	
	public int TotalUnitsSold;
	public int DailyMissionsClaimed;
	public int AchievementsClaimed;  
	/// <summary>
	/// Computed rather than stored: daily missions plus achievements claimed, e.g. 12 + 3 gives 15.
	/// </summary>
	public int TotalMissionsClaimed
	{ 
		get{ return this.DailyMissionsClaimed + this.AchievementsClaimed; }
	}

	public int FriendsUsed;
	public int StrangersUsed;
	public int TotalFriendsInvited; 
	public int FriendOrbsTotalTimeSent;
	public int FriendOrbsTimeSentToday;
	public int MissionAdsViewed;
		
	/// <summary>
	/// Inserts the unit and returns true only when unitNum is not already present; a duplicate
	/// returns false. The append followed by Sort keeps the list ordered for the next BinarySearch,
	/// e.g. [3,9] plus 5 becomes [3,5,9].
	/// </summary>
	public bool AddUnitsOwnBeforeIfNotExist(int unitNum)
	{
		if (this.UnitsOwnedBefore.BinarySearch(unitNum) < 0)
		{
			this.UnitsOwnedBefore.Add(unitNum);
			this.UnitsOwnedBefore.Sort();
			return true;
		}
		return false;
	}
}
