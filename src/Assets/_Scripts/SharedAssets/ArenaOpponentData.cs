/*
 * Arena opponent record read from JSON. Its level is derived from Exp through UserProgress, and
 * its league from ArenaService's reward tiers.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class ArenaOpponentData
{
	[JsonProperty("_id")]
	public string				MongoId;
	public string				Name;
	public int					Exp;
	public int					ArenaWins;
	public int					Rank;
	public int					Rating;
	public bool					Defeated;
	public bool					DefeatedBy;

	public UserUnitData[]		ArenaDefenseTeam;

	public int CalculateCurLvl ()
	{
		int curLvl = 1;
		int expInLvl = 0;
		UserProgress.CalculateCurLvlAndExp (Exp, ref curLvl, ref expInLvl);
		return curLvl;
	}

	public int League
	{
		get
		{
			// search league from high to low. Then, if the requirements are equal, choose the higher league.
			if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList == null)
			{
				return 0;
			}
			for (int idx = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count - 1; idx >= 0; --idx)
			{
				ArenaWeeklyRewards reward = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[idx];
				// Scans tiers from the top, and ReqRank 0 means no rank cap. With tiers (rating,
				// rank) of (0,0), (1000,0) and (1500,100), rank 250 with rating 1600 fails tier 2
				// and returns 1. No match, or no list, returns 0.
				if (Rank <= reward.ReqRank || reward.ReqRank == 0)
                {
                    if (Rating >= reward.ReqRating)
					{
                        return idx;
					}
				}
			}
			return 0;
		}
	}
}
