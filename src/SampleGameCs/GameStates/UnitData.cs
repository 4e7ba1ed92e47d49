/*
 * Serializable unit definitions read from JSON, with Id mapped from "_id". They hold asset bundle
 * ids and versions, element, rarity, base stats with per-level gains and bless multipliers, skill
 * names, passives and fusion and sell values. They also list evolution targets, each with its coin
 * cost.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class EvolveData
{
	public int EvolveToUnitNum;
	public int CoinCost;

	public EvolveData()
	{}
}

[Serializable]
public class UnitData : EntityData
{
	[JsonProperty(PropertyName = "_id")]
	public int Id;
	public int PortraitBundle;
	public int PortraitBundleVersion;
	public int IconBundle;
	public int IconBundleVersion;
	public int CreepBundle;
	public int CreepBundleVersion;
	public int DiscBundle;
	public int DiscBundleVersion;
	public int SSBundleVersion;
	public int FSBundleVersion;
	public int PSBundleVersion;
	public string Name;
	public ElementEnum Elem;
	public string Race;
	public int Rarity;
	public int Cost;
	public int MaxLvl;
	/// <summary>
	/// Newtonsoft.Json keeps a field's initial value when the property is missing from the JSON, so
	/// ExpCurve stays 100 in that case.
	/// </summary>
	public int ExpCurve = 100;
	public int Radius;
	public int HPBase;
	public float HPGain;
	public int AtkBase;
	public float AtkGain;
	public int SpdBase;
	public float SpdGain;
	public int RecBase;
	public float RecGain;
	public string SS;
	public string FS;
	public string[] Passives;
	public float HPBlessMult;
	public float AtkBlessMult;
	public float SpdBlessMult;
	public float RecBlessMult;
	public string HitEffect;
	public int FusionExp;
	public int SellValue;
	public int SellValueLvl;
	public EvolveData[] EvolvedForms;
	public int IsToastWhenSummon;
	public int IsToastWhenCapture;
	public string Lore;
}
