/*
 * Serializable records that describe one enemy creep placed in a wave. Each record holds its
 * position, unit number, collider shape, level and stats with multipliers, capture chances, and
 * kill rewards with their chances. It also lists its FS entries, each with a level and Cd, and its
 * passives with levels.
 */
using System;
using UnityEngine;

[Serializable]
public class CreepUnitFSData
{
	public string	Name;
	public int		Lvl;
	public int		Cd;
}

[Serializable]
public class CreepUnitPassiveData
{
	public string	Name;
	public int		Lvl;
}

[Serializable]
public class CreepUnitCaptureData
{
	public int	UnitNum;
	public float Chance;
}

[Serializable]
public class CreepUnitData
{
	public int X;
	public int Y;
	public int UnitNum;
	public float SpriteRadius;
	public ColliderTypeEnum ColliderType;
	public float Radius;
	public float HalfHeight;
	public int Lvl;
	public int Atk;
	public int HP;
	public int Rec;
	public bool Adjusted;
	public float AtkMult;
	public float HPMult;
	public float RecMult;
	public bool HFlip;
	/// <summary>
	/// Each entry pairs a unit number with the chance of capturing it.
	/// </summary>
	public CreepUnitCaptureData[] CaptureData;
	public int KillGem;
	public float GemChance;
	public int KillBonusCoin;
	public float BonusCoinChance;
    public float EventTokenChance;
	public int KillExp;
	public bool IsBoss;
	public int InitialAddCd;
	public CreepUnitFSData[] FS;
	public CreepUnitPassiveData[] Passives;
}
