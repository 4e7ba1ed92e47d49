/*
 * Serialisable arena match record, with its id read from JSON "_id", win and lose outcomes, and a
 * seed.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
public class ArenaGameData
{
	[JsonProperty("_id")]
	public string 	MongoId;
	public string	OpponentId;
	public int		RatingIfWin;
	public int		RatingIfLose;
	public int		CoinsIfWin;
	public int		GemsIfWin;
	public int		ValorIfWin;
	public int		StamIfWin;
	public int		EventTokensIfWin;
	public int		RandomSeed;
}
