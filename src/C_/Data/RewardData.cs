/*
 * Reward entry with a type, quantity and integer parameters, plus icon names derived from the
 * type.
 */
using UnityEngine;
using Newtonsoft.Json;
using System;

[Serializable]
public class RewardData
{
	public RewardTypeEnum Type;
	public int Qty;
	public int[] Params;
	
	[JsonIgnore]
	public string ItemIcon
	{
		// Appends the enum name, so Shard gives "iconRewardShard".
		get{ return "iconReward"+this.Type.ToString(); }
	}
	
	[JsonIgnore]
	public string IconOverlay
	{
		get{
			switch (this.Type) {
			case RewardTypeEnum.Shard: return "shard";
			}
			// Only Shard has an overlay; every other type returns null.
			return null;
		}
	}
	
	public enum RewardTypeEnum
	{
		Coin,
		Orb,
		Gem,
		Stamina,
		BoxSpace,
		Unit,
		ArenaTicket,
		ValorPoint,
		PremiumSummon,
		RarePremiumSummon,
		Shard,
		ViewAd,
	};
}
