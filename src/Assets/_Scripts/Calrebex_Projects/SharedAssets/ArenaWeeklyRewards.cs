/*
 * Serialisable arena reward tier: rating and rank thresholds, a reward list, and per-win valor,
 * stamina and coin amounts.
 */
using UnityEngine;
using System;

[Serializable]
public class ArenaWeeklyRewards
{
	public string				Name;
	public int					ReqRating               = 0;
	public int					ReqRank					= 0;

	public RewardData[]			Rewards;

	public int					MatchWonValor			= 0;
	public int					MatchWonStamina			= 1;
    public int					MatchWonCoins           = 100;
}
