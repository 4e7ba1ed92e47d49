/*
 * Serializable battle tower state: the season, co-op count left, the current stage's position and
 * enemy HP, rare rewards, chests opened by key, and unit usage counts.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class BattleTowerData{
	public int Season;
	public int CoOpLeft;
	public int CurStageNum;
	public int CurStageTurnCount;
	public int CurStagePattern;
	public int CurStageWave;
	public StageData CurStageData;
	public float[] CurStageEnemiesHp;
	/// <summary>
	/// Arrays and dictionaries start empty rather than null, so new instances can be iterated
	/// without null checks.
	/// </summary>
	public RewardData[] StageRareRewards = new RewardData[0];
	public int[] OpenedRareChests = new int[0];
	public Dictionary<string, int[]> OpenedChests = new Dictionary<string, int[]>();
	public Dictionary<string, int> UsedUnits = new Dictionary<string, int>();
}
