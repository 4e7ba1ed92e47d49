/*
 * Counters kept by the client: units defeated, in total and by element, plus single-turn and
 * single-stage bests. TotalUnitsDefeated drives KillEnemies mission progress.
 */
using UnityEngine;
using System;

[Serializable]
public class UserRecordsClientUpdated 
{
	public int ActiveSkillActivations;
	public int TotalUnitsDefeated;      
	public int FireUnitsDefeated;
	public int WaterUnitsDefeated;
	public int GrassUnitsDefeated;
	public int LightUnitsDefeated;
	public int DarkUnitsDefeated;
	
	public int OneTurnMostDamage;
	public int OneTurnMostRicochets;
	public int OneTurnMostHits;
	public int OneTurnMostUnitsCaptured;
	
	
	public int OneStageMostGemRetries;
	public int OneStageMostBoostsCollected;
	public int OneStageMostFriendsActivated;
	public int OneStageMostUnitsCaptured;
}
