/*
 * Client side of the arena mode. Each RPC method builds a WWWForm with build and restart fields,
 * and all but one add a JSON payload AES-encrypted under a freshly generated IV. The form is
 * posted through WWWUtility.DialogIfUnsucessfulJob, and the callback decrypts the reply with that
 * same IV. The reply's data is then copied into this singleton's fields or the
 * PersistentDataController user. Replies starting with "error:" are handled without decryption.
 * StartGame snapshots the rating and stores the match, SubmitGameResult applies its outcome, and
 * the ranking calls fill the rank, rating and reward tiers that MyLeague and LeagueToString read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using UnityEngine;

using Newtonsoft.Json;

public class ArenaService : SolvaraMonoSingleton<ArenaService>
{
    #region RPC response classes
    /// <summary>
    /// Decrypted reply of stageCompleteArena.php as read by SubmitGameResult.
    /// </summary>
    public class EndGameReturnData
    {
        /// <summary>
        /// SubmitGameResult adds this to _myRating; e.g. a start rating of 1200 and a gain of 15
        /// leave MyRating 1215 against MyRatingAtStartOfMatch 1200.
        /// </summary>
        public int RatingGained;
        public int ArenaVictoryAura;
        /// <summary>
        /// Compared with GeneralService.ServerTimestamp in MyVictoryAura; the aura counts only
        /// while this value is the greater.
        /// </summary>
        public int ArenaVictoryAuraExpiry;
        /// <summary>
        /// Keyed by opponent id; SubmitGameResult copies each key into its value's MongoId before
        /// listing the values.
        /// </summary>
        public Dictionary<string, ArenaOpponentData> ArenaOpponents;
        /// <summary>
        /// Only Stamina and LastStamRegen are read from it; the other currencies are incremented
        /// from the client's CoreGameEarnings instead.
        /// </summary>
        public UserCurrencies Currencies;
    }
    
    /// <summary>
    /// Decrypted reply of both opponent-list endpoints used by GetArenaOpponents.
    /// </summary>
    public class GetOpponentListReturnData
    {
        /// <summary>
        /// Both ticket fields overwrite the user's stored currencies before the opponent list is
        /// built.
        /// </summary>
        public int ArenaTickets;
        public int LastArenaTicketsRefresh;
        public Dictionary<string, ArenaOpponentData> ArenaOpponents;
    }
    
    /// <summary>
    /// Decrypted reply of arenaRankingListGet.php; wins, rating and rank are copied into this
    /// service's fields together.
    /// </summary>
    public class GetRankingListReturnData
    {
        public int ArenaWins;
        public int Rating;
        public int Rank;
        public int RatingAtMaxRank;        		 
        /// <summary>
        /// Copied into _arenaRankingTopList and then sorted by Rank, so the order sent by the
        /// server does not matter.
        /// </summary>
        public ArenaOpponentData[] TopPlayers;
    }
    #endregion

    #region Member variables
    /// <summary>
    /// Replaced whole by GetArenaOpponents and SubmitGameResult rather than edited in place; null
    /// until one of them receives a reply.
    /// </summary>
    private List<ArenaOpponentData> _opponentList;
    private int _myWins;
    /// <summary>
    /// Set from the server by GetArenaTopRankings and moved by the RatingGained delta in
    /// SubmitGameResult.
    /// </summary>
    private int _myRating;
    /// <summary>
    /// Snapshot taken by StartGame before its request is sent.
    /// </summary>
    private int _myRatingAtStartOfMatch;
    private int _myRank;
    private List<ArenaOpponentData> _arenaRankingTopList;
    /// <summary>
    /// Previous period's top players, filled by GetArenaPrevTopRankings.
    /// </summary>
    private List<ArenaHallOfFamerData> _arenaPrevRankingTopList;
    /// <summary>
    /// Reward tiers in reply order; an index into this list is what MyLeague returns and
    /// LeagueToString accepts.
    /// </summary>
    private List<ArenaWeeklyRewards> _arenaWeeklyRewardsList;
    /// <summary>
    /// Match returned by the last successful StartGame.
    /// </summary>
    private ArenaGameData _curArenaGame;
    #endregion

    #region Properties
    public List<ArenaOpponentData> OpponentList
    {
        get
        {
            return _opponentList;
        }
    }
    
    public int MyWins
    {
        get
        {
            return _myWins;
        }
    }
    
    public int MyRating
    {
        get
        {
            return _myRating;
        }
    }
    
    public int MyRatingAtStartOfMatch
    {
        get
        {
            return _myRatingAtStartOfMatch;
        }
    }
    
    public int MyRank
    {
        get
        {
            return _myRank;
        }
    }
    
    /// <summary>
    /// Index of the reward tier the player currently qualifies for, or 0 when the tiers are not
    /// loaded or none matches.
    /// </summary>
    public int MyLeague
    {
        get
        {
            if(_arenaWeeklyRewardsList == null)
                return 0;
            
            // Walks tiers from the last index down and returns the first that both rank and rating
            // satisfy, so the highest matching index wins; a ReqRank of 0 means no rank limit.
            // With tiers [0]{ReqRank 0, ReqRating 0}, [1]{ReqRank 0, ReqRating 1000}, [2]{ReqRank
            // 100, ReqRating 1500}, rank 250 and rating 1600 skip index 2 (250 > 100) and return
            // 1.
            for (int i = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList.Count - 1; i >= 0; i--)
            {
                var t = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[i];
                if (SolvaraMonoSingleton<ArenaService>.Instance.MyRank <= t.ReqRank || t.ReqRank == 0)
                {
                    if (SolvaraMonoSingleton<ArenaService>.Instance.MyRating >= t.ReqRating)
                        return i;
                }
            }
            
            // Reached when no tier matches, so index 0 doubles as the fallback league.
            return 0;
        }
    }
    
    /// <summary>
    /// Aura level from the persisted user, counted only before its expiry timestamp and clamped to
    /// 0–5.
    /// </summary>
    public int MyVictoryAura
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
            {
                // The clamp caps each multiplier below at 5 × 0.03 = 0.15.
                return Mathf.Clamp(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura, 0, 5);
            }
            
            return 0;
        }
    }
    
    public List<ArenaOpponentData> ArenaRankingTopList
    {
        get
        {
            return _arenaRankingTopList;
        }
    }
    
    public List<ArenaHallOfFamerData> ArenaPrevRankingTopList
    {
        get
        {
            return _arenaPrevRankingTopList;
        }
    }
    
    public List<ArenaWeeklyRewards> ArenaWeeklyRewardsList
    {
        get
        {
            return _arenaWeeklyRewardsList;
        }
    }
    
    /// <summary>
    /// Holds the match stored by StartGame.
    /// </summary>
    public ArenaGameData CurArenaGame
    {
        get
        {
            return _curArenaGame;
        }
        // Outside the editor this setter logs an error and leaves the field unchanged; StartGame
        // writes the backing field directly instead.
        set
        {
            if(!Application.isEditor)
            {
                Debug.LogError("Cannot reassign CurArenaGame outside of ArenaService!");
                return;
            }
            
            _curArenaGame = value;
        }
    }
    
    /// <summary>
    /// Linear in the aura level: level 3 gives 0.09, the same value as the attack multiplier.
    /// </summary>
    public float MyVictoryAuraHpMultiplier
    {
        get
        {
            return MyVictoryAura * .03f;
        }
    }
    
    public float MyVictoryAuraAtkMultiplier
    {
        get
        {
            return MyVictoryAura * .03f;
        }
    }
    
    /// <summary>
    /// Integer count of 604800-unit blocks (7 × 86400) since GameGlobals.ArenaTimeOffset; e.g.
    /// offset 0 and timestamp 1,300,000 give 1,300,000 / 604800 = 2 by integer division.
    /// </summary>
    public int Period
    {
        get
        {
            return (SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - GameGlobals.ArenaTimeOffset) / 604800;
        }
    }
    #endregion
    
    protected override void Awake()
    {
        base.Awake();

        // Keeps this object, with its cached lists and rating, alive across scene loads.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Clears only the ranking and reward lists so the next fetch reloads them; the opponent list,
    /// wins, rating, rank and current match are kept.
    /// </summary>
    public void Reset()
    {
        _arenaRankingTopList = null;
        _arenaPrevRankingTopList = null;
        _arenaWeeklyRewardsList = null;
    }

    /// <summary>
    /// Maps a MyLeague index to its tier Name. It returns an empty string if the tiers are not
    /// loaded or the index is past the end.
    /// </summary>
    public string LeagueToString(int league)
    {
        if(_arenaWeeklyRewardsList != null && league < _arenaWeeklyRewardsList.Count)
        {
            return _arenaWeeklyRewardsList[league].Name;
        }
        
        return string.Empty;
    }

    #region RPC Calls
    /// <summary>
    /// Asks the server to start a match against opponentId with the active team. onComplete gets
    /// (true, game) on success and (false, null) on a transport error or an "error:" reply.
    /// </summary>
    public void StartGame(string opponentId, Action<bool, ArenaGameData> onComplete)
    {
        // Taken before the request, so it holds the rating the match began with even if the
        // request later fails.
        _myRatingAtStartOfMatch = _myRating;
        
        WWWForm form = new WWWForm();

        // The same IV encrypts the payload and later decrypts the reply, which is why the callback
        // captures it.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("android", "1");
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
        Hashtable data = new Hashtable(7);

        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["opponent"] = opponentId;
        // The team is serialized to a JSON string first, so it travels as a string inside the
        // outer JSON object rather than as a nested object.
        data["team"] = JsonConvert.SerializeObject(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex));

        string iv2;
        // MyPassword returns the password value and hands back its own IV through iv2; both go
        // inside the encrypted payload.
        data["password"] = Utility.MyPassword(out iv2);
        data["passwordIv"] = iv2;

        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/stageStartArena.php";

        // The callback returns false only for transport errors; server errors and successful
        // replies return true.
        WWWUtility.DialogIfUnsucessfulJob(url, form, false, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                if(onComplete != null)
                {
                    onComplete(false, null);
                }
                
                return false;
            }
            
            if(www.text.StartsWith("error:"))
            {
                // An "expired" server error becomes a dialog asking the player to reselect an
                // opponent; other server errors are only logged.
                if(www.text.Contains("expired"))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("New Arena Week", "A new arena week has started. Please reselect your opponent!", "Ok");
                }
                else
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                }
                
                if(onComplete != null)
                {
                    onComplete(false, null);
                }
                
                return true;
            }
            
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            // Decryption is reached only when the reply is not an error, and uses the IV generated
            // for this request.
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            // Written to the backing field, which bypasses the editor-only CurArenaGame setter.
            _curArenaGame = JsonConvert.DeserializeObject<ArenaGameData>(result);
            
            // Both attempt counters rise on a successful start, before the match is played.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesAttempted++;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PvpStagesAttempted++;

            if (onComplete != null)
            {
                onComplete(true, _curArenaGame);
            }
            
            return true;
        });
    }
    
    /// <summary>
    /// Reports a finished arena match and applies its results locally. A null GameInstanceId skips
    /// the request and reports false. Otherwise onComplete(true) runs only after a successful
    /// reply, and is not called on transport or server errors.
    /// </summary>
    public void SubmitGameResult(CoreGameSetup setup, CoreGameEarnings gameEarnings, bool isWin, Action<bool> onComplete = null)
    {
        if (setup.GameInstanceId == null)
        {
            Debug.LogWarning("Trying to submit game wth invalid game instance id. Skipped submission.");
            
            if (onComplete != null)
                onComplete(false);
            
            return;
        }
        
        WWWForm form = new WWWForm();

		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        
        Hashtable data = new Hashtable();
        
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["gameId"] = setup.GameInstanceId;
        // Sent as the strings "1"/"0", while check and check2 are sent as the integers 1/0.
        data["wasMatchWon"] = isWin ? "1" : "0";
        data["usersTeam"] = setup.Team1StartingUnits;
        data["check"] = setup.Check.Value ? 1 : 0;
        data["check2"] = setup.Check2.Value ? 1 : 0;

        // Collects only missions flagged IsUpdatedOnClient, clearing the flag as each is added, so
        // a later submission carries only missions changed after this point.
        List<UpdatedMission> dailyUpdate = new List<UpdatedMission>(4);
        
        for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
        {
            var mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i];
            if (mission.IsUpdatedOnClient)
            {
                UpdatedMission updatedMission = new UpdatedMission();
                updatedMission.Id = mission.Id;
                updatedMission.CurValue = mission.CurValue;
                mission.IsUpdatedOnClient = false;

                dailyUpdate.Add(updatedMission);
            }
        }
        
        data["updatedDailyMissions"] = dailyUpdate.ToArray();
        
        // The same collection pass, run for event missions.
        List<UpdatedMission> eventUpdate = new List<UpdatedMission>(4);
        
        for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
        {
            var mission = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i];
            if (mission.IsUpdatedOnClient)
            {
                UpdatedMission updatedMission = new UpdatedMission();
                updatedMission.Id = mission.Id;
                updatedMission.CurValue = mission.CurValue;
                mission.IsUpdatedOnClient = false;

                eventUpdate.Add(updatedMission);
            }
        }
        
        data["updatedEventMissions"] = eventUpdate.ToArray();
         
        if (Debug.isDebugBuild) Debug.Log(JsonConvert.SerializeObject(data));

        // Payload encrypted under iv; the reply is decrypted with that same iv further down.
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/stageCompleteArena.php";

        WWWUtility.DialogIfUnsucessfulJob(url, form, false, false, (www) =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
            }
            
            // A server error discards the local SaveGame and persists that change before logging.
            if(www.text.StartsWith("error:"))
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
                SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
            }
            
            if (Debug.isDebugBuild) Debug.Log("submit arena match" + www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            var returnData = JsonConvert.DeserializeObject<EndGameReturnData>(result);
            
            // Aura level and expiry are overwritten from the server; MyVictoryAura and both
            // multipliers read them.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAura = returnData.ArenaVictoryAura;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.ArenaVictoryAuraExpiry = returnData.ArenaVictoryAuraExpiry;

            // Each dictionary key becomes its opponent's MongoId, and the resulting list replaces
            // _opponentList whole.
            List<ArenaOpponentData> opponents = new List<ArenaOpponentData>(returnData.ArenaOpponents.Count);
            foreach (var opponent in returnData.ArenaOpponents)
            {
                opponent.Value.MongoId = opponent.Key;
                opponents.Add(opponent.Value);
            }
            
            _opponentList = opponents;
            
            // The rating moves by the server's delta rather than being replaced; a later
            // GetArenaTopRankings overwrites it with the server value.
            _myRating += returnData.RatingGained;
            
            // Stamina and its regen time come from the server. Coins, gems, orbs, valor and
            // experience are added from the client-side earnings, and the matching record totals
            // grow by the same amounts.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = returnData.Currencies.Stamina;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = returnData.Currencies.LastStamRegen;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += gameEarnings.CoinsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += gameEarnings.GemsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += gameEarnings.OrbsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints += gameEarnings.ValorEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp += gameEarnings.PlayerExpEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += gameEarnings.CoinsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromStages += gameEarnings.CoinsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += gameEarnings.OrbsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromStages += gameEarnings.OrbsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gameEarnings.GemsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalEventTokensGained += gameEarnings.EventTokensEarned;
            
            if(isWin)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesWon++;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PvpStagesWon++;
            }
            
            // Analytics events fire only for Arena mode games and only when
            // GameGlobals.ActivateAnalytics is set.
            if (setup.GameMode == GameModeEnum.Arena && GameGlobals.ActivateAnalytics)
            {
                GA.API.Design.NewEvent("Complete Arena:" + (isWin ? "Win" : "Lose"));
                
                Mixpanel.SendEvent("Complete Arena", new [] {"Win"}, isWin);
            }
            
            if (onComplete != null)
            {
                onComplete(true);
            }
            
            return true;
        });
    }

    /// <summary>
    /// Fetches the opponent list; getNewList selects the endpoint and is also sent as
    /// requestNewList. onComplete runs after any decrypted reply, but not after transport or server
    /// errors.
    /// </summary>
    public void GetArenaOpponents(bool getNewList, Action onComplete = null)
    {        
        WWWForm form = new WWWForm();
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        
        Hashtable data = new Hashtable(3);
        
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["requestNewList"] = getNewList;
        
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = string.Empty;
        
        if(getNewList)
        {
            url = GameGlobals.WebServerAddr + "/arenaOpponentsGetNew.php";
        }
        else
        {
            url = GameGlobals.WebServerAddr + "/arenaOpponentsGetCurrent.php";
        }
        
        WWWUtility.DialogIfUnsucessfulJob(url, form, false, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
            }
            
            if(www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
            }
            
            if (Debug.isDebugBuild) Debug.Log(url);
            
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            // A reply that fails to parse or lacks ArenaOpponents leaves an empty opponent list
            // rather than the old one; the ticket fields may already have been written by then.
            try
            {
                var returnData = JsonConvert.DeserializeObject<GetOpponentListReturnData>(result);
                
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets = returnData.ArenaTickets;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastArenaTicketsRefresh = returnData.LastArenaTicketsRefresh;

                List<ArenaOpponentData> opponents = new List<ArenaOpponentData>(returnData.ArenaOpponents.Count);
                foreach (var opponent in returnData.ArenaOpponents)
                {
                    opponent.Value.MongoId = opponent.Key;
                    opponents.Add(opponent.Value);
                }
                
                _opponentList = opponents;
            }
            catch
            {
                _opponentList = new List<ArenaOpponentData>();
            }

            if (onComplete != null)
            {
                onComplete();
            }
            
            return true;
        });
    }
    
    /// <summary>
    /// Fetches the defense team of the user given by userId. onComplete receives that id back with
    /// the team, so replies can be matched to requests.
    /// </summary>
    public void GetUserDefenseTeam(string userId, Action<string, UserUnitData[]> onComplete)
    {        
        WWWForm form = new WWWForm();
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        
        Hashtable data = new Hashtable(7);
        
        data["user"] = userId;
        
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/arenaDefenseTeamGet.php";
        
        WWWUtility.DialogIfUnsucessfulJob(url, form, true, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
            }
            
            if(www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
            }
            
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            // Stays null when deserialization throws, and is passed to onComplete as null in that
            // case.
            UserUnitData[] defenseTeam = null;
            
            try
            {
                defenseTeam = JsonConvert.DeserializeObject<UserUnitData[]>(result);
            }
            catch (Exception e)
            {
                Debug.LogError(www.url + "\n" + www.text + "\n" + e);
            }
            
            if (onComplete != null)
            {
                onComplete(userId, defenseTeam);
            }
            
            return true;
        });
    }
    
    /// <summary>
    /// Refreshes wins, rating, rank and the sorted top-player list. onComplete receives true after
    /// any decrypted reply, even when parsing failed and the old values remain; it is not called on
    /// transport or server errors.
    /// </summary>
    public void GetArenaTopRankings(Action<bool> onComplete = null)
    {        
        WWWForm form = new WWWForm();
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        
        Hashtable data = new Hashtable(7);
        
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/arenaRankingListGet.php";
        
        WWWUtility.DialogIfUnsucessfulJob(url, form, false, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
			}
			
            if(www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
			}
			
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            try
            {
                var returnData = JsonConvert.DeserializeObject<GetRankingListReturnData>(result);
                
                _myWins = returnData.ArenaWins;
                _myRating = returnData.Rating;
                _myRank = returnData.Rank;

                _arenaRankingTopList = new List<ArenaOpponentData>(returnData.TopPlayers);
                // Ascending by Rank, so the lowest Rank value comes first.
                _arenaRankingTopList.Sort((x, y) => x.Rank.CompareTo(y.Rank));       
            }
            catch (Exception e)
            {
                Debug.LogError(www.url + "\n" + www.text + "\n" + e);
            }
            
            if (onComplete != null)
            {
                onComplete(true);
            }
            
            return true;
        });
    }
    
    /// <summary>
    /// Fetches the previous period's top players. This request sends no encrypted data, only build,
    /// restarts and an IV, and that IV still decrypts the reply.
    /// </summary>
    public void GetArenaPrevTopRankings(Action<bool> onComplete = null)
    {        
        WWWForm form = new WWWForm();
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/arenaPrevWeekTopRanks.php";
        
        WWWUtility.DialogIfUnsucessfulJob(url, form, true, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
			}
			
            if(www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
			}
			
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            try
            {
                // On a parse failure the earlier list is kept and onComplete still receives true.
                var returnData = JsonConvert.DeserializeObject<ArenaHallOfFamerData[]>(result);
                
                _arenaPrevRankingTopList = new List<ArenaHallOfFamerData>(returnData);
            }
            catch (Exception e)
            {
                Debug.LogError(www.url + "\n" + www.text + "\n" + e);
            }
            
            if (onComplete != null)
            {
                onComplete(true);
            }
            
            return true;
        });
    }
    
    /// <summary>
    /// Loads the weekly reward tiers used by MyLeague and LeagueToString; onComplete runs only when
    /// the reply parses.
    /// </summary>
    public void GetRankingRewards(Action onComplete = null)
    {        
        WWWForm form = new WWWForm();
        
		form.AddField("build", GameGlobals.Build.ToString());
		form.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);
        
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        
        Hashtable data = new Hashtable(7);
        
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(data), iv));
        form.AddField("iv", iv);
        
        string url = GameGlobals.WebServerAddr + "/arenaRewardsGet.php";
        
        WWWUtility.DialogIfUnsucessfulJob(url, form, false, true, (www)=>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                
                return false;
            }
            
            if(www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                
                return true;
            }
            
            if (Debug.isDebugBuild) Debug.Log("arenaRewardsGet.php");
            
            if (Debug.isDebugBuild) Debug.Log(www.text);
            
            var result = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild) Debug.Log(result);
            
            try
            {
                // Replaces the tier list whole; the order of tiers in the reply becomes the league
                // index.
                _arenaWeeklyRewardsList = JsonConvert.DeserializeObject<List<ArenaWeeklyRewards>>(result);
                
                if (onComplete != null)
                {
                    onComplete();
                }
            }
            catch (Exception e)
            {
                Debug.LogError(www.url + "\n" + www.text + "\n" + e);
            }
            
            return true;
        });
    }
    #endregion
    
    /// <summary>
    /// Linear in level and independent of arena state: level 25 gives 0.5, level 50 gives 1.0.
    /// </summary>
    public float CalBonusHpMultiplier(int playerLevel)
    {
        return playerLevel / 50f;
    }
}
