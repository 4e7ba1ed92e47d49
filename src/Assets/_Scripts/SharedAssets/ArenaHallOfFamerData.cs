/*
 * Serialisable hall-of-fame entry, with its id read from JSON "_id", its stats and last winning
 * team.
 */
using UnityEngine;
using Newtonsoft.Json;

[System.Serializable]
public class ArenaHallOfFamerData
{
	[JsonProperty("_id")]
	public string				MongoId;
	public string				Name;
	public int					ArenaWins;
	public int					Rank;
	public int					Rating;

	public UserUnitData[]		LastVictoriousTeam;
	public int					League;
}
