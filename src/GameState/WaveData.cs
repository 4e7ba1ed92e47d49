/*
 * Serializable wave definitions. A wave lists its creeps, deposit prefabs with percent chances and
 * an optional background prefab, and a pattern groups waves under an id and a chance value.
 */
using System;
using UnityEngine;

[Serializable]
public class WaveDepositData
{
	public string PrefabName;
	public float PercentChance;
}

[Serializable]
public class StageCreepWaveData
{
	public CreepUnitData[]		Creeps;
	public WaveDepositData[]	Deposits;
	public string				BgPrefab = null;
}

[Serializable]
public class CreepWavePattern
{
	public int Id;
	public int Chance;
	public StageCreepWaveData[] CreepWaves;
}
