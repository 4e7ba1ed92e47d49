/*
 * Keeps the player's unit collection in PersistentDataController in step with the web server for
 * team setup, tutorial completion, level-up fusion, evolution, selling, gacha pulls, shard summons
 * and leader choice. Each request is built the same way: a WWWForm carries the build and restart
 * version, and a Hashtable or dictionary of arguments is serialized to JSON, encrypted with a
 * freshly generated IV and sent along with that IV. The handlers that expect data decrypt the
 * reply with the same IV and deserialize it into one of the nested return-data classes. They then
 * write the server's numbers into the local user (units, currencies, ServerUpdated records), raise
 * the matching event or callback, and send analytics when GameGlobals.ActivateAnalytics is set.
 * UpdateTeamSetup, CompleteTutorial and SetLeaderUnit go through
 * WWWUtility.RepeatIfUnsucessfulJob, and the rest go through DialogIfUnsucessfulJob.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

/// <summary>
/// Local user data is changed only inside the response handlers. A change therefore shows up
/// locally only after the server has replied.
/// </summary>
public class UserUnitDataService : SolvaraMonoSingleton<UserUnitDataService> {
    public delegate void OnDataChangeDelegate();
    public delegate void OnEvolveCompleteDelegate(EvolveUnitReturnData returnData);
    public delegate void OnFusionCompleteDelegate(FuseUnitReturnData returnData);
    public delegate void OnGachaCompleteDelegate(GachaReturnData returnData);
    public delegate void OnSellCompleteDelegate(SellUnitsReturnData returnData);

    /// <summary>
    /// Each of these events is raised after its reply has been applied to the local user, so
    /// handlers already see the updated units, currencies and records.
    /// </summary>
    public event OnGachaCompleteDelegate OnGachaComplete;
    public event OnFusionCompleteDelegate OnFusionComplete;
    public event OnEvolveCompleteDelegate OnEvolveComplete;
    public event OnSellCompleteDelegate OnSellComplete;

    /// <summary>
    /// Reply to a gacha pull. Every unit listed is appended to User.Units, and the three balances
    /// replace the local ones outright.
    /// </summary>
    public class GachaReturnData {
        public UserUnitData[] Units;

        public int OrbsLeft;
        public int GemsLeft;
        public int CoinsLeft;
    }

    /// <summary>
    /// Reply to ShardSummon. PiecesLeft overwrites the shard count stored under the requested unit
    /// number.
    /// </summary>
    public class ShardSummonReturnData {
        public UserUnitData Unit;

        public int PiecesLeft;
    }

    /// <summary>
    /// Reply to FuseUnits. The *Up fields are increments added to the main unit, and CoinsLeft
    /// replaces the coin balance.
    /// </summary>
    public class FuseUnitReturnData {
        public int CoinsLeft;

        /// <summary>
        /// This value only picks the success record. 3.0 or more counts as a 3x success, 2.0 up to
        /// 3.0 as 2x, and 1.5 up to 2.0 as 1.5x. For example, 2.5 bumps LevelUp2p0Successes, while
        /// 1.2 bumps none.
        /// </summary>
        public float Multiplier;

        public int ExpUp;
        public int SSLvlUp;
        public int FSLvlUp;
        public int PS1LvlUp, PS2LvlUp, PS3LvlUp;

        public int AtkBlessUp, HpBlessUp, RecBlessUp, SpdBlessUp;
    }

    public class EvolveUnitReturnData {
        public UserUnitData EvolvedUnit;
        public UserUnitData LeaderUnit; //This can be null if not evolving the current leader unit

        /// <summary>
        /// Subtracted from the local coin balance, whereas the other replies carry the balance that
        /// remains.
        /// </summary>
        public int CoinsUsed;
    }

    /// <summary>
    /// Reply to SellUnits. CoinsLeft replaces the coin balance, and the difference from the old
    /// balance is recorded as coins gained.
    /// </summary>
    public class SellUnitsReturnData {
        public string[] SoldUnitsIds;
        public int CoinsLeft;
    }

    /// <summary>
    /// Picks the gacha endpoint in GachaUnit and decides which currency records and analytics
    /// events are written.
    /// </summary>
    public enum GachaType {
        Gem,
        Orb,
    }

    protected override void Awake() {
        base.Awake();
        // Keeps the single instance alive across scene loads, so subscribers to the events above
        // keep their registration.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Sends the active team index, all team slots and the ids of locked units. Local data is only
    /// read here, never written.
    /// </summary>
    public void UpdateTeamSetup() {
        if (Debug.isDebugBuild) {
            Debug.Log("Updating team setup");
        }

        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(4);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["activeTeamIndex"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex.ToString();
        dict["teamData"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData;

		// Collects the MongoId of every unit whose Lock flag is set. When no unit is locked, an
		// empty array is sent.
		var lockUnit = new List<string> ();
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count; i ++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].Lock) {
				lockUnit.Add (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units[i].MongoId);
			}
		}

		dict ["lockData"] = lockUnit.ToArray();

        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/unitsSetTeams.php";

        // A transport error returns false. An "error:" reply is only logged and still returns
        // true, like a success, because no reply data is read.
        WWWUtility.RepeatIfUnsucessfulJob(url, wwwForm, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError(www.text);
            }

            return true;
        });
    }
		
    /// <summary>
    /// Reports the stored tutorial-clear timestamp. Progression is only read here, not changed.
    /// </summary>
    public void CompleteTutorial() {
        if (UnityEngine.Debug.isDebugBuild) {
            UnityEngine.Debug.Log("Completed tutorial");
        }
			
        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(2);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["tutorialCompleteTime"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp;

        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/completeTutorial.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, wwwForm, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError(www.text);
            }

            // Runs for any reply without a transport error, including an "error:" reply. The main
            // menu pop-ups are set up only after the IAP package fetch calls back.
            SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(() => {
                SolvaraMonoSingleton<MainMenuManager>.Instance.SetupPopUps();
            });

            return true;
        });
    }

    /// <summary>
    /// Fuses seeds into mainUnit. The server decides the gains, the reply's increments are added to
    /// mainUnit in place, and the seeds are removed from User.Units. Removal goes through
    /// User.Units.Remove with these objects, so they must match the stored entries.
    /// </summary>
    public void FuseUnits(UserUnitData mainUnit, UserUnitData[] seeds) {
        // Only the ids go to the server. The seeds array itself is captured by the handler for
        // removal and record counts.
        var seedIds = new string[seeds.Length];
        for (int i = 0; i < seeds.Length; i++) {
            seedIds[i] = seeds[i].MongoId;
        }

        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(3);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["unitId"] = mainUnit.MongoId;
        dict["seedIds"] = seedIds;

        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/unitsLevelUp.php";

        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            if (Debug.isDebugBuild) {
                Debug.Log(www.text);
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            // Decrypted with the same iv that encrypted this request, so the value captured above
            // must not be regenerated between sending and reading.
            var rawJson = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log(rawJson);
            }

            var returnData = JsonConvert.DeserializeObject<FuseUnitReturnData>(rawJson);

            // The level before fusion is computed before Exp is raised, so analytics can report
            // FromLvl and ToLvl. It stays 0 when no local unit data exists.
            var unitStat = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(mainUnit.UnitNum);
            int lvlBefore = 0;
            if (unitStat != null) {
                lvlBefore = mainUnit.CalculateCurLvl(unitStat.ExpCurve, unitStat.MaxLvl);
            }

            mainUnit.Exp += returnData.ExpUp;
            mainUnit.FSExp += returnData.FSLvlUp;
            mainUnit.SSExp += returnData.SSLvlUp;
            mainUnit.PS1Exp += returnData.PS1LvlUp;
            mainUnit.PS2Exp += returnData.PS2LvlUp;
            mainUnit.PS3Exp += returnData.PS3LvlUp;
            mainUnit.AtkBless += returnData.AtkBlessUp;
            mainUnit.HpBless += returnData.HpBlessUp;
            mainUnit.RecBless += returnData.RecBlessUp;
            mainUnit.SpdBless += returnData.SpdBlessUp;

            //Update Records
            var coinsUsed = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins - returnData.CoinsLeft;
            // The coins used must be derived before this overwrite. For example, 5000 before with
            // 3800 left gives 1200, which feeds TotalCoinsUsed, CoinsUsedToLevelUnits and the
            // analytics Cost.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = returnData.CoinsLeft;

            // A seed that is not in the list is skipped without a message, whereas EvolveUnit logs
            // a warning for a missing material.
            for (int i = 0; i < seeds.Length; i++) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(seeds[i]);
            }

            //Update PlayerRecords
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUpFusions++;
            // Each passive slot adds its own increment to the one shared PassiveSkillLevelsGained
            // total. For example, increments of 1, 0 and 2 add 3.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ActiveSkillLevelsGained += returnData.SSLvlUp;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendSkillLevelsGained += returnData.FSLvlUp;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += returnData.PS1LvlUp;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += returnData.PS2LvlUp;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += returnData.PS3LvlUp;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsUsed += coinsUsed;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsUsedToLevelUnits += coinsUsed;
            // Counts every seed passed in, whatever the reply says.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForLeveling += seeds.Length;

            if (returnData.Multiplier >= 3f) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp3p0Successes++;
            } else if (returnData.Multiplier >= 2f) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp2p0Successes++;
            } else if (returnData.Multiplier >= 1.5f) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LevelUp1p5Successes++;
            }

            if (OnFusionComplete != null) {
                OnFusionComplete(returnData);
            }

            // The mission count is refreshed only when
            // SolvaraMonoSingleton<AdventureMap>.Reference is non-null.
            if (SolvaraMonoSingleton<AdventureMap>.Reference != null) {
                SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.UpdateMissionCount();
            }

            //Analytics
            if (GameGlobals.ActivateAnalytics && unitStat != null) {
                // Recomputed from the updated Exp, so FromLvl and ToLvl bracket this one fusion.
                var lvlAfter = mainUnit.CalculateCurLvl(unitStat.ExpCurve, unitStat.MaxLvl);

                GA.API.Design.NewEvent("Fusion:Rarity " + unitStat.Rarity + ":Unit " + mainUnit.UnitNum);
                Mixpanel.SendEvent("Fusion", new[] { "Unit", "Rarity", "FromLvl", "ToLvl", "Cost", "SeedCount" }, new object[] {mainUnit.UnitNum, unitStat.Rarity, lvlBefore,  lvlAfter, coinsUsed, seeds.Length });
            }

            return true;
        });
    }

    /// <summary>
    /// Evolves baseUnit into evolveToUnitNum and consumes the materials. The reply carries a new
    /// unit with its own MongoId, so the base unit is replaced in the collection rather than
    /// updated, and references to it by id must be rewritten.
    /// </summary>
    public void EvolveUnit(UserUnitData baseUnit, int evolveToUnitNum, UserUnitData[] materials) {
        var materialIds = new List<string>();
        for (int i = 0; i < materials.Length; i++) {
            materialIds.Add(materials[i].MongoId);
        }

        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(4);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["unitId"] = baseUnit.MongoId;
        dict["evoToUnitNum"] = evolveToUnitNum;
        // Sent as a List, which Json.NET writes as the same JSON array as the string[] used in
        // FuseUnits.
        dict["seedIds"] = materialIds;

        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/unitsEvolve.php";

        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            if (Debug.isDebugBuild) {
                Debug.Log(www.text);
            }

            var rawJson = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log(rawJson);
            }
            var returnData = JsonConvert.DeserializeObject<EvolveUnitReturnData>(rawJson);

            //Before Evolving we need to replace the evolving unit id with the new unit id on any lists based on mongoID (Teams and lockData)
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData.Length; i ++) {
                var curTeam = SolvaraMonoSingleton<PersistentDataController>.Instance.User.TeamData[i];
                // Every slot of every team is scanned and null slots are skipped, so a base unit
                // placed in several teams is replaced in each one.
                for (int j = 0; j < curTeam.Length; j ++) {
                    if (curTeam[j] != null && curTeam[j].Equals(baseUnit.MongoId)) {
                        curTeam[j] = returnData.EvolvedUnit.MongoId;
                    }
                }
            }

            // The base unit and materials are removed before the evolved unit is added. A missing
            // material only logs a warning, and the remaining removals still go ahead.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(baseUnit);
            for (int i = 0; i < materials.Length; i++) {
                if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(materials[i])) {
                    Debug.LogWarning("Missing evolve material to remove from inventory after evolving");
                }
            }

            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(returnData.EvolvedUnit);
            if (returnData.LeaderUnit != null) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = returnData.LeaderUnit;
            }

            // Subtracted rather than replaced. For example, 8000 coins with CoinsUsed 2500 leaves
            // 5500.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins -= returnData.CoinsUsed;

            //Update PlayerRecords
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.EvolveFusions++;

            // Rarity is looked up for the target unit number, not the base unit. Only rarities 2
            // to 5 have a counter, and the block is skipped when no local data exists.
            var unitStat = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(evolveToUnitNum);
            if (unitStat != null) {
                if (unitStat.Rarity == 5) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsEvolved++;
                }

                if (unitStat.Rarity == 4) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsEvolved++;
                }

                if (unitStat.Rarity == 3) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsEvolved++;
                }

                if (unitStat.Rarity == 2) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsEvolved++;
                }
            }

            // Adds base minus evolved for each skill value. For example, a base SSExp of 4 and an
            // evolved SSExp of 1 adds 3. baseUnit is still held by the handler even though it has
            // been removed from User.Units.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ActiveSkillLevelsGained += (baseUnit.SSExp - returnData.EvolvedUnit.SSExp);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FriendSkillLevelsGained += (baseUnit.FSExp - returnData.EvolvedUnit.FSExp);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += (baseUnit.PS1Exp - returnData.EvolvedUnit.PS1Exp);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += (baseUnit.PS2Exp - returnData.EvolvedUnit.PS2Exp);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.PassiveSkillLevelsGained += (baseUnit.PS3Exp - returnData.EvolvedUnit.PS3Exp);

            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsUsed += returnData.CoinsUsed;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsUsedToEvolveUnits += returnData.CoinsUsed;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsFusedForEvolution += materials.Length;

            if (OnEvolveComplete != null) {
                OnEvolveComplete(returnData);
            }

            if (SolvaraMonoSingleton<AdventureMap>.Reference != null) {
                SolvaraMonoSingleton<MainMenuBtmBar>.Instance.AdditionalUI.UpdateMissionCount();
            }

            //Analytics
            if (GameGlobals.ActivateAnalytics) {

                // Analytics rarity comes from the base unit, whereas the evolve record above used
                // the target unit.
                var unit = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(baseUnit.UnitNum);
                if (unit != null) {
                    GA.API.Design.NewEvent("Evolve:Rarity " + unit.Rarity + ":Unit " + baseUnit.UnitNum);
                }

                int[] materialUnits = new int[materials.Length];
                for (int i = 0; i < materials.Length; i++) {
                    materialUnits[i] = materials[i].UnitNum;
                }

                // materialUnits holds unit numbers in the same order as materials.
                Mixpanel.SendEvent("Evolve", new[] {"FromUnit", "ToUnit", "Seeds"}, new object[] { baseUnit.UnitNum, evolveToUnitNum, materialUnits });
            }

            return true;
        });
    }

    /// <summary>
    /// Sells the given units. Only their ids are sent, and on reply the coin balance is replaced
    /// and the units are removed from User.Units.
    /// </summary>
    public void SellUnits(UserUnitData[] unitsToSell) {
        var ids = new string[unitsToSell.Length];
        for (int i = 0; i < ids.Length; i++) {
            ids[i] = unitsToSell[i].MongoId;
        }

        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(2);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["unitIds"] = ids;

        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/unitsSell.php";

        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (Debug.isDebugBuild) {
                Debug.Log(www.text);
            }

            var rawJson = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log(rawJson);
            }

            var returnData = JsonConvert.DeserializeObject<SellUnitsReturnData>(rawJson);

            // The old balance is read before the overwrite. For example, 1000 before with 1350
            // left gives coinsGained 350, which is added to two records and sent to analytics.
            var coinsBefore = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = returnData.CoinsLeft;
            var coinsGained = returnData.CoinsLeft - coinsBefore;

            // Counts the units passed in.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSold += unitsToSell.Length;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromSellingUnits += coinsGained;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinsGained;

            // Removal comes after the records and before OnSellComplete, so handlers see the list
            // without the sold units.
            for (int i = 0; i < unitsToSell.Length; i++) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Remove(unitsToSell[i]);
            }
            
            if (OnSellComplete != null) {
                OnSellComplete(returnData);
            }

            //Analytics
            if (GameGlobals.ActivateAnalytics) {
                GA.API.Design.NewEvent("Sell Units", unitsToSell.Length);

                var unitNums = new int[unitsToSell.Length];
                for (int i = 0; i < unitsToSell.Length; i++) {
                    unitNums[i] = unitsToSell[i].UnitNum;
                }

                // A unit with no local data keeps level 0 in its slot, so unitLvls stays
                // index-aligned with unitNums.
                var unitLvls = new int[unitsToSell.Length];
                for (int i = 0; i < unitsToSell.Length; i++) {
                    var stat = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitsToSell[i].UnitNum);
                    if (stat == null) {
                        continue;
                    }

                    unitLvls[i] = unitsToSell[i].CalculateCurLvl(stat.ExpCurve, stat.MaxLvl);
                }

                Mixpanel.SendEvent("Sell Units", new[] {"CoinsGained", "UnitNums", "UnitLvls"}, new object[] { coinsGained, unitNums, unitLvls });
            }

            return true;
        });
    }

    /// <summary>
    /// Pulls count units using gems or orbs. The request also carries the whole local Currencies
    /// object alongside the count.
    /// </summary>
    public void GachaUnit(GachaType gachaType, int count) {
        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(2);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["count"] = count;
        dict["currencies"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies;
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        // The endpoint is chosen after the payload is built. An unknown type logs and returns
        // without sending, so no event fires.
        var url = GameGlobals.WebServerAddr;
        switch (gachaType) {
            case GachaType.Gem:
                url += "/gachaGems.php";
                break;
            case GachaType.Orb:
                url += "/gachaOrbs.php";
                break;
            default:
                Debug.LogError("Invalid Gacha Type");
                return;
        }

        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            if (Debug.isDebugBuild) {
                Debug.Log(www.text);
            }

            var rawJson = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log(rawJson);
            }

            var returnData = JsonConvert.DeserializeObject<GachaReturnData>(rawJson);

            // All granted units are appended and the three balances replaced from the reply before
            // any record is written.
            for (int i = 0; i < returnData.Units.Length; i++) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(returnData.Units[i]);
            }

            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = returnData.GemsLeft;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = returnData.OrbsLeft;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = returnData.CoinsLeft;

            //Update Records based on gacha type
            if (gachaType == GachaType.Gem) {
                // Spending is computed locally as cost per pull times the units returned. For
                // example, with a GemGachaCost of 5 and 10 units, 50 is added to both gem totals.
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsUsedToSummonUnits += GameGlobals.GemGachaCost * returnData.Units.Length;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.GemGachaCost * returnData.Units.Length;
            } else if (gachaType == GachaType.Orb) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsUsedToSummonUnits += GameGlobals.OrbGachaCost * returnData.Units.Length;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsUsed += GameGlobals.OrbGachaCost * returnData.Units.Length;
            }

            //Update Records based on gotten units
            for (int i = 0; i < returnData.Units.Length; i++) {
                // Each returned unit is counted once by element, with Nature going to
                // GrassUnitsSummoned, and once by rarity 1 to 6. unitStat is used directly, so
                // every returned UnitNum must have local unit data.
                var unitStat = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(returnData.Units[i].UnitNum);

                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSummoned++;
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                if (unitStat.Elem == ElementEnum.Dark) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsSummoned++;
                } else if (unitStat.Elem == ElementEnum.Light) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsSummoned++;
                } else if (unitStat.Elem == ElementEnum.Fire) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsSummoned++;
                } else if (unitStat.Elem == ElementEnum.Water) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsSummoned++;
                } else if (unitStat.Elem == ElementEnum.Nature) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsSummoned++;
                }

                if (unitStat.Rarity == 1) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity1UnitsSummoned++;
                } else if (unitStat.Rarity == 2) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsSummoned++;
                } else if (unitStat.Rarity == 3) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsSummoned++;
                } else if (unitStat.Rarity == 4) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsSummoned++;
                } else if (unitStat.Rarity == 5) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsSummoned++;
                } else if (unitStat.Rarity == 6) {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity6UnitsSummoned++;
                }
            }

            if (OnGachaComplete != null) {
                OnGachaComplete(returnData);
            }

            //Analytics
            if (GameGlobals.ActivateAnalytics) {
                // Gem analytics price the pull as GemGachaCost times the requested count and list
                // the received unit numbers. If Units is null, an empty array is sent instead.
                if (gachaType == GachaType.Gem) {
                    int[] unitNums = new int[0];
                    if (returnData != null && returnData.Units != null) {
                        unitNums = new int[returnData.Units.Length];
                        for (int i = 0; i < returnData.Units.Length; i++) {
                            unitNums[i] = returnData.Units[i].UnitNum;
                        }
                    }

                    GA.API.Business.NewEvent("Gacha", "Gem", GameGlobals.GemGachaCost * count);
                    Mixpanel.SendEvent("UseGem", new[] {"Type", "Count", "Units"}, new object[] { "Gacha Premium", count, unitNums });
                } else if (gachaType == GachaType.Orb) {
                    GA.API.Business.NewEvent("Gacha", "Orb", GameGlobals.OrbGachaCost * count);
                    Mixpanel.SendEvent("UseOrb", new[] {"Type", "Count" }, new object[] { "Summon", GameGlobals.OrbGachaCost * count});
                }
            }
				
            return true;
        });
    }

    /// <summary>
    /// Summons one copy of unitNum from its shards. The result goes to onComplete, which may be
    /// null, rather than to an event.
    /// </summary>
    public void ShardSummon(int unitNum, Action<ShardSummonReturnData> onComplete) {
        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        var dict = new Hashtable(2);
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["unitNum"] = unitNum;
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/shardSummon.php";

        WWWUtility.DialogIfUnsucessfulJob(url, wwwForm, true, true, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            if (www.text.StartsWith("error:")) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            if (Debug.isDebugBuild) {
                Debug.Log(www.text);
            }

            var rawJson = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild) {
                Debug.Log(rawJson);
            }

            var returnData = JsonConvert.DeserializeObject<ShardSummonReturnData>(rawJson);

            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(returnData.Unit);
            // Shards is keyed by the unit number as a string, and the stored count is overwritten
            // with the server's PiecesLeft.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum.ToString()] = returnData.PiecesLeft;

            // Records follow the same element and rarity rules as GachaUnit, applied to the single
            // returned unit, which must have local unit data.
            var unitStat = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(returnData.Unit.UnitNum);
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsSummoned++;
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

            if (unitStat.Elem == ElementEnum.Dark) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.DarkUnitsSummoned++;
            } else if (unitStat.Elem == ElementEnum.Light) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.LightUnitsSummoned++;
            } else if (unitStat.Elem == ElementEnum.Fire) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.FireUnitsSummoned++;
            } else if (unitStat.Elem == ElementEnum.Water) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.WaterUnitsSummoned++;
            } else if (unitStat.Elem == ElementEnum.Nature) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GrassUnitsSummoned++;
            }

            if (unitStat.Rarity == 1) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity1UnitsSummoned++;
            } else if (unitStat.Rarity == 2) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity2UnitsSummoned++;
            } else if (unitStat.Rarity == 3) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity3UnitsSummoned++;
            } else if (unitStat.Rarity == 4) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity4UnitsSummoned++;
            } else if (unitStat.Rarity == 5) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity5UnitsSummoned++;
            } else if (unitStat.Rarity == 6) {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.Rarity6UnitsSummoned++;
            }

            if (onComplete != null) {
                onComplete(returnData);
            }

            //Analytics
            if (GameGlobals.ActivateAnalytics) {
                GA.API.Design.NewEvent("Shard Summon:" + unitNum);
                Mixpanel.SendEvent("Shard Summon", new[] {"Unit"}, new object[] { unitNum });
            }
				
            return true;
        });
    }

    /// <summary>
    /// Makes leaderUnit the leader on the server and assigns it locally only on a non-error reply.
    /// On an error reply, the reply text is shown in a dialog instead.
    /// </summary>
    public void SetLeaderUnit(UserUnitData leaderUnit) {
        var wwwForm = new WWWForm();
        wwwForm.AddField("build", GameGlobals.Build.ToString());
        wwwForm.AddField("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        // Both values are strings, so a string dictionary is serialized here rather than a
        // Hashtable.
        var dict = new Dictionary<string, string>();
        dict["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        dict["unitId"] = leaderUnit.MongoId;
        wwwForm.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(dict), iv));
        wwwForm.AddField("iv", iv);

        var url = GameGlobals.WebServerAddr + "/unitsSetLeader.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, wwwForm, (www) => {
            if (www.error != null) {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }

            // The prefix checked is "error" without a colon, so any reply beginning with that word
            // takes the dialog branch. Both branches return true.
            if (www.text.StartsWith("error")) {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", www.text, "Ok", null, true, false);
            } else {
                if (Debug.isDebugBuild) {
                    Debug.Log("SetLeaderUnit complete");
                }
				
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.LeaderUnit = leaderUnit;
            }
				
            return true;
        });
    }
}
