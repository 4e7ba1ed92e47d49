/*
 * Sends Battle Tower requests to the game server and applies the replies to the persisted user
 * record. Each request method builds a WWWForm with the build number, the restart version and an
 * AES-encrypted JSON payload tied to a fresh iv. It posts the form through
 * WWWUtility.DialogIfUnsucessfulJob, then decrypts the reply with that same iv, deserialises it
 * with Newtonsoft.Json and writes the result into PersistentDataController's User. Current stage,
 * opened chests, used units and season are read through to User.BattleTower, while ranking and
 * reward pool data are cached in this singleton's own fields. StartStage, OpenRewardChest and
 * ResetFatique dereference User.BattleTower, so it must be loaded first, for example by
 * GetCurStageSummary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BattleTowerService : SolvaraMonoSingleton<BattleTowerService>
{
    /// <summary>
    /// Ranking snapshot for the local player. These ints stay 0 until GetRankingList succeeds, and
    /// are then overwritten together from one response.
    /// </summary>
    int _myRank = 0;
    int _myFurthestStage = 0;
    int _myTurnsTaken = 0;
    /// <summary>
    /// Replaced by the server's list on each successful GetRankingList rather than merged, then
    /// sorted ascending by Rank.
    /// </summary>
    List<BattleTowerRankedUserData> _rankingList = new List<BattleTowerRankedUserData>();

    /// <summary>
    /// Starts as an empty array so RewardPool returns a usable array before the first fetch.
    /// GetRewardPool overwrites it only when deserialisation does not throw.
    /// </summary>
    RewardData[] _rewardPool = new RewardData[0];

    /// <summary>
    /// Hands out the cached list object itself. A later GetRankingList assigns a new list, so
    /// callers holding the old reference keep the previous snapshot.
    /// </summary>
    public List<BattleTowerRankedUserData> RankingList
    {
        get
        {
            return _rankingList;
        }
    }
    public int MyRank
    {
        get
        {
            return _myRank;
        }
    }

    public int MyFurthestStage
    {
        get
        {
            return _myFurthestStage;
        }
    }

    public int MyTurnsTaken
    {
        get
        {
            return _myTurnsTaken;
        }
    }

    /// <summary>
    /// Returns the cached array instance; its contents change only when GetRewardPool replaces the
    /// whole array.
    /// </summary>
    public RewardData[] RewardPool
    {
        get
        {
            return _rewardPool;
        }
    }

    /// <summary>
    /// Reads straight through to the persisted user record, reflecting whichever object
    /// GetCurStageSummary or SubmitGameResult last assigned. Unlike the properties below, it does
    /// not check BattleTower for null.
    /// </summary>
    public BattleTowerData BattleTowerData
    {
        get
        {
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower;
        }
    }

    /// <summary>
    /// This and the next two properties return null instead of throwing while User.BattleTower is
    /// unset, so callers must handle null before tower data is loaded.
    /// </summary>
    public StageData CurStageData
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower == null)
            {
                return null;
            }
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageData;
        }
    }

    /// <summary>
    /// Keys are stage numbers as decimal strings, so stage 12 is "12". Values are the chest indices
    /// opened on that stage, which OpenRewardChest appends to.
    /// </summary>
    public Dictionary<string, int[]> OpenedChests
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower == null)
            {
                return null;
            }
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedChests;
        }
    }

    /// <summary>
    /// ResetFatique removes a unit's id from this dictionary after a successful server reply; the
    /// int values are not read in this class.
    /// </summary>
    public Dictionary<string, int> UsedUnits
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower == null)
            {
                return null;
            }
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.UsedUnits;
        }
    }

    /// <summary>
    /// Integer division of the server timestamp, so every timestamp in one block of 86400 shares a
    /// value: 172799 gives 1 and 172800 gives 2.
    /// </summary>
    public int CurSeason
    {
        get
        {
            return SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;
        }
    }

    /// <summary>
    /// Season number carried by the loaded tower data, or 0 while none is loaded. CurSeason, by
    /// contrast, is computed from server time.
    /// </summary>
    public int CurDataSeason
    {
        get
        {
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower == null)
            {
                return 0;
            }
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.Season;
        }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this object, with its cached ranking and reward pool, alive across
    /// scene changes.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Fetches the player's tower state and replaces User.BattleTower with it. onComplete gets true
    /// only after that assignment, and false on transport or server-reported errors. showLoad is
    /// forwarded to WWWUtility unchanged.
    /// </summary>
    public void GetCurStageSummary(bool showLoad, Action<bool> onComplete)
    {
        // Every request method follows this pattern. A fresh iv encrypts the JSON payload, and the
        // callback captures the same iv to decrypt the reply, so one iv serves both directions of
        // a request.
        WWWForm w = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        w.AddField("iv", iv);
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("android", "1");
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        // The payload carries only the user's MongoId; it is serialised to JSON, encrypted with
        // the iv and sent as the data field.
        Hashtable data = new Hashtable(1);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerCurStageGet.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            showLoad,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return false;
                }
                // Server-side failures come back as text starting with "error:". The check happens
                // before Decrypt, so such text is never passed to it.
                if (www.text.StartsWith("error:"))
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(www.text);
                    }
                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                // The whole BattleTower object is replaced, not merged. Dictionaries previously
                // taken from OpenedChests or UsedUnits belong to the old object and no longer
                // track the user's data.
                BattleTowerData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<BattleTowerData>(jsonString);
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower = returnData;

                if (onComplete != null)
                {
                    onComplete(true);
                }
                return true;
            }
        );
    }

    /// <summary>
    /// Asks the server to start the current stage with the given units and an optional friend.
    /// onComplete receives the server's seed, game instance id and remaining co-op count, or null
    /// on any error.
    /// </summary>
    public void StartStage(string[] unitsUsed, string friendId, Action<StartStageReturnData> onComplete)
    {
        WWWForm w = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        w.AddField("iv", iv);
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("android", "1");
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        Hashtable data = new Hashtable(5);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        // The friend key is omitted for solo runs. The Hashtable's capacity argument is only an
        // initial size, so the six possible entries still fit.
        if (friendId != null)
        {
            data["friend"] = friendId;
        }
        data["unitsUsed"] = unitsUsed;
        // CurStageNum of the loaded tower data names the stage to start; a null BattleTower throws
        // here before any request is sent.
        data["curStageNum"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum;

        string encryptIv;
        // Utility.MyPassword also yields its own iv through the out parameter, and both travel
        // inside the encrypted payload.
        data["password"] = Utility.MyPassword(out encryptIv);
        data["passwordIv"] = encryptIv;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerStageStart.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            false,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(null);
                    }
                    return false;
                }
                if (www.text.StartsWith("error:"))
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(www.text);
                    }
                    if (onComplete != null)
                    {
                        onComplete(null);
                    }
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                StartStageReturnData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<StartStageReturnData>(jsonString);

                // Only the co-op allowance is copied into persisted state; RandomSeed and
                // GameInstanceId are left for the caller to use.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CoOpLeft = returnData.CoOpLeft;

                // Analytics are sent only for runs without a friend id, and only when
                // GameGlobals.ActivateAnalytics is set.
                if (GameGlobals.ActivateAnalytics && friendId == null)
                {
                    GA.API.Design.NewEvent("Start BT:" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum + ":" + (friendId == null ? "SP" : "Coop"));
                    Mixpanel.SendEvent(
                        "Start BT",
                        new string[]
                        {
                            "Stage",
                            "Friend"
                        },
                        new object[]
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageNum,
                            !(friendId == null)
                        }
                    );
                }
                // The attempts counter rises only after the server accepts the start, so failed
                // requests are not counted.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.BattleTowerStagesAttempted += 1;

                if (onComplete != null)
                {
                    onComplete(returnData);
                }
                return true;
            }
        );
    }

    /// <summary>
    /// Deserialised by field name from the decrypted reply; fields absent from the JSON keep their
    /// defaults of 0 or null.
    /// </summary>
    public class StartStageReturnData
    {
        public int RandomSeed;
        public string GameInstanceId;
        public int CoOpLeft;
    }

    /// <summary>
    /// Reports a finished tower game and folds the outcome into local state. Tower data, stamina
    /// and captured units are assigned from the reply. Coin, gem, orb, experience and record totals
    /// are incremented locally from the gameEarnings this client submitted. onComplete(true) fires
    /// after all updates, and false on errors.
    /// </summary>
    public void SubmitGameResult(CoreGameSetup setup, bool stageCleared, CoreGameEarnings gameEarnings, int waveIdx, int turnCount, float[] enemiesHpLeft, Action<bool> onComplete)
    {
        WWWForm w = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        w.AddField("iv", iv);
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("android", "1");
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        Hashtable data = new Hashtable(12);
        // PlayerIdx 0 is sent as host, and the same test later decides which record counters are
        // incremented.
        data["isHost"] = setup.PlayerIdx == 0;
        data["mode"] = setup.GameMode.ToString();
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["gameId"] = setup.GameInstanceId;
        data["isStageCleared"] = stageCleared;
        data["earnings"] = gameEarnings;
        data["waveClearedTo"] = waveIdx;
        data["enemiesHpLeft"] = enemiesHpLeft;
        data["turnCount"] = turnCount;
        // Client-maintained records and the starting team are sent with the result inside the
        // encrypted payload.
        data["clientRecords"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated;
        data["team"] = setup.Team1StartingUnits;
        // Both check values are sent as the integers 1 or 0 rather than as booleans.
        data["check"] = (setup.Check.Value ? 1 : 0);
        data["check2"] = (setup.Check2.Value ? 1 : 0);
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerStageEnd.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            false,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return false;
                }
                // Server-reported errors are logged in every build type here, not only in debug
                // builds.
                if (www.text.StartsWith("error:"))
                {
                    Debug.Log(www.text);

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                SubmitGameReturnData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<SubmitGameReturnData>(jsonString);

                // Tower data, stamina and LastStamRegen are overwritten with server values, while
                // captured units are appended to the existing list.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower = returnData.BattleTowerData;

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = returnData.StaminaLeft;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = returnData.LastStamRegen;

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.AddRange(returnData.UnitsCaptured);
                // Currencies grow by the client-submitted earnings. With 100 coins and CoinsEarned
                // 25, the user ends at 125, and TotalCoinsGained and CoinsFromStages each gain 25.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += gameEarnings.CoinsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += gameEarnings.GemsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += gameEarnings.OrbsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.Exp += gameEarnings.PlayerExpEarned;

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += gameEarnings.CoinsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromStages += gameEarnings.CoinsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += gameEarnings.OrbsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromStages += gameEarnings.OrbsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gameEarnings.GemsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalEventTokensGained += gameEarnings.EventTokensEarned;

                // This counter rises on every successful submit where the player index is 0,
                // whether or not the stage was cleared.
                if (setup.PlayerIdx == 0)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.BattleTowerCoOpHelp += 1;
                }

                if (stageCleared)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromStages += gameEarnings.GemsEarned;
                    // Cleared stages are counted only for PlayerIdx 0, so a cleared game at
                    // another player index leaves this counter unchanged.
                    if (setup.PlayerIdx == 0)
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.BattleTowerStagesCleared += 1;
                }

                if (onComplete != null)
                {
                    onComplete(true);
                }
                return true;
            }
        );
    }

    /// <summary>
    /// Shape of the decrypted SubmitGameResult reply; UnitsCaptured is appended to User.Units, so
    /// an empty array adds nothing.
    /// </summary>
    public class SubmitGameReturnData
    {
        public BattleTowerData BattleTowerData;
        public int StaminaLeft;
        public int LastStamRegen;
        public UserUnitData[] UnitsCaptured;
        RewardData RareChestReward;
    }

    /// <summary>
    /// Opens one chest of a stage, optionally paying gems, then records the chest as opened and
    /// applies the returned reward to currencies, shards and records. User.BattleTower, its
    /// OpenedChests and its OpenedRareChests must be non-null. onComplete gets the parsed reply, or
    /// null on errors.
    /// </summary>
    public void OpenRewardChest(int stageNum, int chestIdx, bool useGems, Action<OpenChestReturnData> onComplete)
    {
        WWWForm w = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        w.AddField("iv", iv);
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("android", "1");
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        Hashtable data = new Hashtable(3);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["stageNum"] = stageNum;
        data["chestIdx"] = chestIdx;
        // useGems is only forwarded; the resulting gem balance is taken from the server's GemsLeft
        // below.
        data["useGems"] = useGems;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerOpenChest.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            true,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(null);
                    }
                    return false;
                }
                if (www.text.StartsWith("error:"))
                {
                    Debug.Log(www.text);

                    if (onComplete != null)
                    {
                        onComplete(null);
                    }
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                // Bookkeeping happens before the reply is parsed. If key "3" holds [0], opening
                // chest 2 on stage 3 yields [0, 2]. An absent key starts a new one-element array.
                // Indices are appended without a duplicate check.
                string stageKey = stageNum.ToString();
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedChests.ContainsKey(stageKey))
                {
                    int[] opened = SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedChests[stageKey];
                    // Array.Resize allocates a new array and copies into it, so the enlarged array
                    // must be written back into the dictionary or the added index would be lost.
                    Array.Resize(ref opened, opened.Length + 1);
                    opened[opened.Length - 1] = chestIdx;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedChests[stageKey] = opened;
                }
                else
                {
                    int[] opened = new int[] { chestIdx };
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedChests[stageKey] = opened;
                }

                OpenChestReturnData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<OpenChestReturnData>(jsonString);
                RewardData reward = returnData.Reward;

                // Gems are first set to the server's GemsLeft, and a Gem reward below is then
                // added on top of that figure.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = returnData.GemsLeft;
                if (returnData.IsRareChest)
                {
                    // Grows OpenedRareChests by one and stores the stage number last, so [4]
                    // becomes [4, 7] after a rare chest on stage 7.
                    Array.Resize(ref SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests, SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests.Length + 1);
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests[SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.OpenedRareChests.Length - 1] = stageNum;
                }

                // Each listed reward type adds Qty to its currency, and some also add it to record
                // counters. A null reward or a type not listed here changes nothing.
                if (reward != null)
                {
                    if (reward.Type == RewardData.RewardTypeEnum.ArenaTicket)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalArenaTicketsGained += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaTicketsBattleTower += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.BoxSpace)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.Coin)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromBattleTower += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.Gem)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromBattleTower += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.Orb)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromBattleTower += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.Stamina)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += reward.Qty;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromBattleTower += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.ValorPoint)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints += reward.Qty;
                    }
                    else if (reward.Type == RewardData.RewardTypeEnum.Shard)
                    {
                        // Shard rewards need Params[0] as the shard key; without it an error is
                        // logged and nothing is granted. An absent key is created with Qty,
                        // otherwise Qty is added, so 3 existing plus Qty 2 gives 5.
                        if (reward.Params == null || reward.Params.Length <= 0)
                        {
                            Debug.LogError("Invalid reward");
                        }
                        else
                        {
                            string shardType = reward.Params[0].ToString();
                            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards.ContainsKey(shardType))
                            {
                                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[shardType] += reward.Qty;
                            }
                            else
                            {
                                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[shardType] = reward.Qty;
                            }
                        }
                    }
                }

                // The caller is notified before the analytics events, which are sent on every
                // successful open with a fixed amount of 5.
                if (onComplete != null)
                {
                    onComplete(returnData);
                }

                if (GameGlobals.ActivateAnalytics)
                {
                    GA.API.Business.NewEvent("BT Chest", "Gem", 5);
                    Mixpanel.SendEvent("UseGem", new string[] { "Type" }, new object[] { "BT Chest" });
                }
                return true;
            }
        );
    }

    public class OpenChestReturnData
    {
        public bool IsRareChest;
        public RewardData Reward;
        public int GemsLeft;
    }

    /// <summary>
    /// Asks the server to clear a unit's fatigue. On a non-null reply it sets gems to GemsLeft,
    /// removes unitId from UsedUnits and reports true. User.BattleTower must be loaded.
    /// </summary>
    public void ResetFatique(string unitId, Action<bool> onComplete)
    {
        WWWForm w = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        w.AddField("iv", iv);
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("android", "1");
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        Hashtable data = new Hashtable(2);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        data["unitId"] = unitId;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerResetFatigue.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            true,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return false;
                }
                if (www.text.StartsWith("error:"))
                {
                    if (Debug.isDebugBuild)
                    {
                        Debug.Log(www.text);
                    }
                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                ResetFatigueReturnData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<ResetFatigueReturnData>(jsonString);
                // Json.NET yields null for a literal null reply. In that case no user state
                // changes, onComplete is not called and the callback returns false.
                if (returnData != null)
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = returnData.GemsLeft;
                    // Dictionary.Remove returns false rather than throwing when unitId is absent,
                    // so a unit missing from UsedUnits still completes successfully.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.UsedUnits.Remove(unitId);

                    if (onComplete != null)
                    {
                        onComplete(true);
                    }
                    return true;
                }

                if (GameGlobals.ActivateAnalytics)
                {
                    GA.API.Business.NewEvent("BT Reset FATG", "Gem", GameGlobals.BattleTowerRemoveFatigueGemReq);
                    Mixpanel.SendEvent("UseGem", new string[] { "Type" }, new object[] { "BT FATG" });
                }

                return false;
            }
        );
    }

    /// <summary>
    /// Shape of the decrypted reset-fatigue reply; GemsLeft becomes the user's gem balance.
    /// </summary>
    public class ResetFatigueReturnData
    {
        public int GemsLeft;
        public Dictionary<string, int> UsedUnits;
    }

    /// <summary>
    /// Fetches the tower leaderboard plus the player's own rank, stage and turns into this
    /// service's cached fields. On transport or server-reported errors onComplete is not invoked;
    /// only success calls it, with true.
    /// </summary>
    public void GetRankingList(Action<bool> onComplete)
    {
        WWWForm w = new WWWForm();
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        // This request sends no android field and adds iv once, after the payload. The capacity of
        // 7 is only a sizing hint for the single entry.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable data = new Hashtable(7);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerRankingListGet.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            false,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                    return false;
                }
                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                    return true;
                }
                if (Debug.isDebugBuild)
                {
                    Debug.Log(www.text);
                }
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log(jsonString);
                }

                GetRankingListReturnData returnData = Newtonsoft.Json.JsonConvert.DeserializeObject<GetRankingListReturnData>(jsonString);

                // All four cached values are replaced from one reply before sorting, so readers
                // see one consistent snapshot once onComplete(true) runs.
                _rankingList = returnData.RankingList;
                _myRank = returnData.Rank;
                _myTurnsTaken = returnData.TurnsTaken;
                _myFurthestStage = returnData.StageNum;

                // Orders by ascending Rank, so ranks 3, 1, 2 become 1, 2, 3. List.Sort is not
                // stable, so entries with equal Rank may swap relative order.
                _rankingList.Sort((x, y) => {
                    return x.Rank.CompareTo(y.Rank);
                });

                if (onComplete != null)
                {
                    onComplete(true);
                }
                return true;
            }
        );
    }

    /// <summary>
    /// Rank, StageNum and TurnsTaken are copied into MyRank, MyFurthestStage and MyTurnsTaken.
    /// </summary>
    public class GetRankingListReturnData
    {
        public int Rank;
        public int StageNum;
        public int TurnsTaken;
        public int StageAtMaxRank;

        public List<BattleTowerRankedUserData> RankingList;
    }

    /// <summary>
    /// Fetches the reward pool into _rewardPool. Transport or server errors report false. A
    /// deserialisation failure is logged and leaves the previous pool in place without calling
    /// onComplete.
    /// </summary>
    public void GetRewardPool(Action<bool> onComplete)
    {
        WWWForm w = new WWWForm();
        w.AddField("build", GameGlobals.Build.ToString());
        w.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        Hashtable data = new Hashtable(7);
        data["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        w.AddField("data", SolvaraAES.Instance.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(data), iv));
        w.AddField("iv", iv);

        string url = GameGlobals.WebServerAddr + "/battleTowerRewardPoolGet.php";

        WWWUtility.DialogIfUnsucessfulJob(
            url,
            w,
            false,
            true,
            (WWW www) =>
            {
                if (www.error != null)
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return false;
                }
                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                    if (onComplete != null)
                    {
                        onComplete(false);
                    }
                    return true;
                }
                // The raw reply is not logged before decrypting here; only the decrypted JSON is,
                // and only in debug builds.
                string jsonString = SolvaraAES.Instance.Decrypt(www.text, iv);

                if (Debug.isDebugBuild)
                {
                    Debug.Log("battleTowerRewardPoolGet.php: " + jsonString);
                }

                // The try also wraps onComplete, so an exception from the caller's handler is
                // caught and logged too. The callback returns true either way.
                try
                {
                    _rewardPool = Newtonsoft.Json.JsonConvert.DeserializeObject<RewardData[]>(jsonString);

                    if (onComplete != null)
                    {
                        onComplete(true);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(www.url + "\n" + www.text + "\n" + e);
                }
                return true;
            }
        );
    }
}
