/*
 * Holds one ranked battle tower entry for Json.NET, with the "_id" key mapped onto MongoId.
 */
using System;

using UnityEngine;

using Newtonsoft.Json;

[Serializable] 
public class BattleTowerRankedUserData
{
    [JsonProperty("_id")]
    public string MongoId;

    public string Name;
    public int Exp;
    public int StageNum;
    public int TurnsTaken;
    public int Timestamp;
    public int Rank;
    
    /// <summary>
    /// Level starts at 1 and is computed by UserProgress from total Exp.
    /// </summary>
    public int CalculateCurLvl()
    {
        int level = 1;
        int expThisLevel = 0;
        
        UserProgress.CalculateCurLvlAndExp(Exp, ref level, ref expThisLevel);
        
        return level;
    }
}
