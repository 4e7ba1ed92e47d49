/*
 * Claims mission, event-mission and achievement rewards from the game's web server and folds each
 * reply into the user data held by PersistentDataController.Instance.User. Each claim method
 * builds a form with the build number, the restart version and an AES-encrypted JSON payload of
 * the user's MongoId and the claimed Ids, then posts it through WWWUtility.DialogIfUnsucessfulJob.
 * Its callback rejects transport and "error:" replies, then decrypts the reply with the same
 * per-request IV and deserializes it into one of the nested return-data classes. New units, shards
 * and absolute currency totals are applied to the user while a RewardData list of the gains is
 * built. The claimed missions are then flagged, server mission entries are merged into the
 * matching local list by Id, and OnMissionListUpdateComplete is raised with the rewards;
 * SortMissions orders the three local lists separately from this flow.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The service keeps no mission state of its own apart from the event. Every callback reads and
/// writes PersistentDataController.Instance.User at the moment the reply arrives, so it works on
/// whatever user object is loaded then, not on the one loaded when the request was sent.
/// </summary>
public class MissionService : SolvaraMonoSingleton<MissionService>
{
    /// <summary>
    /// Shape of a mission-list reply. Json.NET fills these public fields by name, and any field
    /// missing from the JSON stays null.
    /// </summary>
    public class RequestMissionReturnData
    {
        public MissionData[] DailyMissions;
        public MissionData[] LifetimeMissions;
		public EventMissionData[] EventMissions; 
    }

    /// <summary>
    /// Reply of missionClaimDaily.php and achievementClaim.php. Currencies carries the user's new
    /// totals, not increments; the handlers derive the gains by subtracting the local totals.
    /// Shards maps a shard index, written as a string, to the amount gained. NewMissions holds
    /// entries that replace or extend the local mission list.
    /// </summary>
    public class ClaimMissionReturnData
    {
        public UserUnitData[] NewUnits;
        public UserCurrencies Currencies;
        public Dictionary<string, int> Shards;
        public MissionData[] NewMissions;
    }
	
	/// <summary>
	/// Reply of missionClaimEvent.php. It matches ClaimMissionReturnData, except that the entries
	/// to merge arrive as UpdateMissions and are EventMissionData.
	/// </summary>
	public class ClaimEventMissionReturnData
	{
		public UserUnitData[] NewUnits;
		public UserCurrencies Currencies;
		public Dictionary<string, int> Shards;
		public EventMissionData[] UpdateMissions;
	}

    /// <summary>
    /// Raised after each claim reply that is applied, carrying the list of gains. The achievement
    /// path also raises it with false and a null list when handling the reply throws, so handlers
    /// must accept a null list.
    /// </summary>
    public event OnCompleteHandler OnMissionListUpdateComplete;
    /// <summary>
    /// rewards is the list instance the callback built. In the daily path, an array copy of it also
    /// goes to the per-call callback.
    /// </summary>
    public delegate void OnCompleteHandler(bool success, List<RewardData> rewards);

    void Start()
    {
        // Marks the object to survive scene loads, so the service and the handlers subscribed to
        // its event persist across scenes.
        GameObject.DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Sorts the three user mission lists in place, each by the same three keys. Unclaimed entries
    /// come before claimed ones, because false sorts before true. Next comes SortPriority in
    /// descending order, then IsComplete in reverse. Example: unclaimed priority 5, claimed
    /// priority 9 and unclaimed priority 1 end up ordered 5, 1, 9. List.Sort is not stable, so
    /// entries equal on all keys may swap between calls. The claim methods don't call this, so
    /// callers must re-sort after a merge if they need the order.
    /// </summary>
    public void SortMissions()
    {
        PersistentDataController.Instance.User.DailyMissions.Sort((x, y) => {
            int cmp = x.Claimed.CompareTo(y.Claimed);
            if (cmp != 0)
                return cmp;
            // y is compared against x, so larger SortPriority values come first.
            cmp = y.SortPriority.CompareTo(x.SortPriority);
            if (cmp != 0)
                return cmp;
            // Also reversed: for a bool this puts complete entries ahead of incomplete ones when
            // the first two keys tie.
            return y.IsComplete.CompareTo(x.IsComplete);
        });

        PersistentDataController.Instance.User.LifetimeMissions.Sort((x, y) => {
            int cmp = x.Claimed.CompareTo(y.Claimed);
            if (cmp != 0)
                return cmp;
            cmp = y.SortPriority.CompareTo(x.SortPriority);
            if (cmp != 0)
                return cmp;
            return y.IsComplete.CompareTo(x.IsComplete);
        });
		
		// The event list holds EventMissionData, which is why it has its own lambda, although the
		// keys and their directions are identical.
		PersistentDataController.Instance.User.EventMissions.Sort((x, y) => {
			int cmp = x.Claimed.CompareTo(y.Claimed);
			if (cmp != 0)
				return cmp;
			cmp = y.SortPriority.CompareTo(x.SortPriority);
			if (cmp != 0)
				return cmp;
			return y.IsComplete.CompareTo(x.IsComplete);
		});
    }

    /// <summary>
    /// Sends the Ids of the given missions to missionClaimDaily.php in one request and returns at
    /// once; all state changes happen later in the callback. A null array fails immediately on
    /// missions.Length. When the reply contains units, missions[0] supplies their reward type, so
    /// the array must not be empty then. OnComplete, if given, gets true and an array of the
    /// rewards after OnMissionListUpdateComplete has fired. On an error reply this code calls
    /// neither of them.
    /// </summary>
    public void ClaimDailyMissionRewards(MissionData[] missions, Action<bool, RewardData[]> OnComplete = null)
    {
        // Only the Ids go to the server. The MissionData objects are kept so the callback can flag
        // them claimed.
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; i++)
            missionIds[i] = missions[i].Id;


        // build and restarts are sent in clear beside the encrypted payload.
        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);

        // A fresh IV for this request. The closure below keeps it and uses it to decrypt the
        // reply, so the server must encrypt its answer with the same IV.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        // Json.NET writes the Hashtable as a JSON object, e.g. {"user": MongoId, "missionIds": [3,
        // 7]} for missions with Ids 3 and 7, and that text is what gets encrypted.
        var mongoHash = new Hashtable();
        mongoHash["user"] = PersistentDataController.Instance.User.MongoId;
        mongoHash["missionIds"] = missionIds;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(mongoHash), iv));
        form.AddField("iv", iv);

        string mongoClaimUrl = GameGlobals.WebServerAddr + "/missionClaimDaily.php";
        // The callback returns false for a transport error or a reply starting with "error:", and
        // true once the reply has been applied. Both checks run before decryption, so such error
        // text arrives unencrypted.
        WWWUtility.DialogIfUnsucessfulJob(mongoClaimUrl, form, true, true, delegate(WWW www) {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }
            // The raw and decrypted replies are logged only in debug builds.
            if (Debug.isDebugBuild)
                Debug.Log("missionClaimDaily.php: " + www.text);
            string txt = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
                Debug.Log("missionClaimDaily.php: " + txt);

            // Fields the server omits deserialize to null, hence the null check before each
            // section. The sections run in a fixed order: units, shards, currencies, claim flags,
            // mission merge. The rewards list follows that order.
            var missionInfo = JsonConvert.DeserializeObject<ClaimMissionReturnData>(txt);

            List<RewardData> rewards = new List<RewardData>();

            // Each new unit is added to the owned units and counted in the records, then folded
            // into the rewards so that units sharing a UnitNum share one entry. Example: NewUnits
            // with UnitNum 5, 5, 7 give {5, Qty 2} and {7, Qty 1}. The second Params value comes
            // from the AttrType of the first unit with that number.
            if (missionInfo.NewUnits != null && missionInfo.NewUnits.Length > 0)
            {
                for (int i = 0; i < missionInfo.NewUnits.Length; i++)
                {
                    PersistentDataController.Instance.User.Units.Add(missionInfo.NewUnits[i]);
                    PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(missionInfo.NewUnits[i].UnitNum);
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                    bool handled = false;
                    // Only unit rewards are in the list at this point, so Params[0] is always a
                    // UnitNum here.
                    for (int junk = 0; junk < rewards.Count; junk++)
                    {
                        if (rewards[junk].Params[0] == missionInfo.NewUnits[i].UnitNum)
                        {
                            rewards[junk].Qty += 1;
                            handled = true;
                            break;
                        }
                    }

                    if (!handled)
                    {
                        var reward = new RewardData();
                        // The type is taken from the first claimed mission's reward, not from the
                        // unit, so every unit entry in one reply shares it.
                        reward.Type = missions[0].Reward.Type;
                        reward.Params = new int[] { missionInfo.NewUnits[i].UnitNum, (int)missionInfo.NewUnits[i].AttrType };
                        reward.Qty = 1;
                        rewards.Add(reward);
                    }
                }
            }

            // Each amount is added to the user's existing count for that key, or stored as the
            // first count. Example: local "12" = 3 and reply "12" = 4 leave 7 locally and add a
            // Shard reward with Params {12} and Qty 4.
            if (missionInfo.Shards != null && missionInfo.Shards.Count > 0)
            {
                foreach (KeyValuePair<string, int> shardAmt in missionInfo.Shards)
                {
                    string shardIdx = shardAmt.Key;
                    if (PersistentDataController.Instance.User.Shards.ContainsKey(shardIdx))
                        PersistentDataController.Instance.User.Shards[shardIdx] += shardAmt.Value;
                    else
                        PersistentDataController.Instance.User.Shards[shardIdx] = shardAmt.Value;

                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Shard;
                    // int.Parse throws FormatException for a key that is not a whole number. By
                    // then that key's local count has already been updated.
                    reward.Params = new int[] { int.Parse(shardIdx) };
                    reward.Qty = shardAmt.Value;
                    rewards.Add(reward);
                }             
            }

            // Currencies holds the server's totals after the claim. Every delta is computed before
            // any local value is replaced; replacing first would make each difference zero.
            // Example: local Gems 100 and reply Gems 150 give netGems 50; Gems becomes 150 and a
            // Gem reward of 50 is added.
            if (missionInfo.Currencies != null)
            {
                int netGems = missionInfo.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                int netCoins = missionInfo.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                int netOrbs = missionInfo.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;
                int netBoxSpace = missionInfo.Currencies.BoxSpace - PersistentDataController.Instance.User.Currencies.BoxSpace;
                int netStaminaGained = missionInfo.Currencies.Stamina - PersistentDataController.Instance.User.Currencies.Stamina;
                int netValorPointsGained = missionInfo.Currencies.ValorPoints - PersistentDataController.Instance.User.Currencies.ValorPoints;
                int netArenaTicketsGained = missionInfo.Currencies.ArenaTickets - PersistentDataController.Instance.User.Currencies.ArenaTickets;

                // Each currency is overwritten with the server total whether it rose or not. An
                // entry is added only for a positive gain, so a drop or no change adds none.
                PersistentDataController.Instance.User.Currencies.BoxSpace = missionInfo.Currencies.BoxSpace;
                if (netBoxSpace > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.BoxSpace;
                    reward.Qty = netBoxSpace;
                    rewards.Add(reward);
                }

                PersistentDataController.Instance.User.Currencies.Coins = missionInfo.Currencies.Coins;
                if (netCoins > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Coin;
                    reward.Qty = netCoins;
                    rewards.Add(reward);
                }

                PersistentDataController.Instance.User.Currencies.Gems = missionInfo.Currencies.Gems;
                if (netGems > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Gem;
                    reward.Qty = netGems;
                    rewards.Add(reward);
                }

                PersistentDataController.Instance.User.Currencies.Orbs = missionInfo.Currencies.Orbs;
                if (netOrbs > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Orb;
                    reward.Qty = netOrbs;
                    rewards.Add(reward);
                }

                // The regen timestamp is replaced along with the stamina amount, even when no
                // stamina was gained.
                PersistentDataController.Instance.User.Currencies.Stamina = missionInfo.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = missionInfo.Currencies.LastStamRegen;
                if (netStaminaGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Stamina;
                    reward.Qty = netStaminaGained;
                    rewards.Add(reward);
                }

                // Likewise, the ticket refresh time is taken from the reply together with the
                // ticket count.
                PersistentDataController.Instance.User.Currencies.ArenaTickets = missionInfo.Currencies.ArenaTickets;
                PersistentDataController.Instance.User.Currencies.LastArenaTicketsRefresh = missionInfo.Currencies.LastArenaTicketsRefresh;
                if (netArenaTicketsGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.ArenaTicket;
                    reward.Qty = netArenaTicketsGained;
                    rewards.Add(reward);
                }

                PersistentDataController.Instance.User.Currencies.ValorPoints = missionInfo.Currencies.ValorPoints;
                if (netValorPointsGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.ValorPoint;
                    reward.Qty = netValorPointsGained;
                    rewards.Add(reward);
                }

                // The records add the net values as computed, including zero or negative ones,
                // since no positive check guards them. Box space, stamina, arena tickets and valor
                // points have no record counters here.
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += netGems;
                PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromMissions += netGems;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += netOrbs;
                PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromMissions += netOrbs;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += netCoins;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromMissions += netCoins;  

            }

            // Flags are set on the caller's objects before the merge below. The merge may then put
            // the server's fresh entries into those list slots.
            for (int junk = 0; junk < missions.Length; junk++)
            {
                // A ViewAd mission counts one ad view on each claim. It is flagged claimed, and
                // counted as a claimed daily, only when its local CurValue equals TargetValue.
                // Example: CurValue 2 with TargetValue 3 records the view but leaves the mission
                // unclaimed.
                if (missions[junk].Type == MissionType.ViewAd)
                {
                    PersistentDataController.Reference.User.Records.ServerUpdated.MissionAdsViewed += 1;
                    if(missions[junk].CurValue == missions[junk].TargetValue)
                    {
                        missions[junk].Claimed = true;
                        PersistentDataController.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
                    }    
                }
                else
                {
                    // Any other mission is always flagged claimed. Whether it is in the daily
                    // list, checked with List.Contains (Equals), decides which counter grows.
                    missions[junk].Claimed = true;
                    if (PersistentDataController.Instance.User.DailyMissions.Contains(missions[junk]))
                        PersistentDataController.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
                    else
                        PersistentDataController.Instance.User.Records.ServerUpdated.AchievementsClaimed += 1;
                }
            }

            // Merges server entries into the daily list by Id. A matching slot is replaced by the
            // new object, and since the loop doesn't break, every slot with that Id is replaced.
            // An Id not found is appended. Example: local Ids [1, 2] and reply Ids [2, 4] give [1,
            // new 2, 4].
            if (missionInfo.NewMissions != null && missionInfo.NewMissions.Length > 0)
            {
                for (int open = 0; open < missionInfo.NewMissions.Length; open++)
                {
                    bool handled = false;
                    for (int junk = 0; junk < PersistentDataController.Instance.User.DailyMissions.Count; junk++)
                    {
                        if (PersistentDataController.Instance.User.DailyMissions[junk].Id.Equals(missionInfo.NewMissions[open].Id))
                        {
                            PersistentDataController.Instance.User.DailyMissions[junk] = missionInfo.NewMissions[open];
                            handled = true;
                        }
                    }

                    if (!handled)
                        PersistentDataController.Instance.User.DailyMissions.Add(missionInfo.NewMissions[open]);
                }
            }

            // Listeners get the list itself. OnComplete gets a new array, but the RewardData
            // objects inside are the same instances.
            if (OnMissionListUpdateComplete != null)
                OnMissionListUpdateComplete(true, rewards);

            if(OnComplete != null)
                OnComplete(true, rewards.ToArray());

            // Reached only after every section above has been applied.
            return true;
        });
    }

    /// <summary>
    /// Claims event missions through missionClaimEvent.php, using the same request format and reply
    /// handling as the daily claim. The differences: there is no per-call callback and no ViewAd
    /// rule, and returned entries merge into EventMissions. As there, missions[0] supplies the unit
    /// reward type, and a null array fails immediately on missions.Length.
    /// </summary>
    public void ClaimEventMissionRewards(EventMissionData[] missions)
    {
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; i++)
            missionIds[i] = missions[i].Id;

        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
		
        // This IV also belongs to one request only and is captured by the closure to decrypt the
        // reply.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var mongoHash = new Hashtable();
        mongoHash["user"] = PersistentDataController.Instance.User.MongoId;
        mongoHash["missionIds"] = missionIds;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(mongoHash), iv));
        form.AddField("iv", iv);
		
        string mongoClaimUrl = GameGlobals.WebServerAddr + "/missionClaimEvent.php";
        // As in the daily claim, error replies are rejected with false before any decryption.
        WWWUtility.DialogIfUnsucessfulJob(mongoClaimUrl, form, true, true, delegate(WWW www) {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }
            if (Debug.isDebugBuild)
                Debug.Log("missionClaimEvent.php: " + www.text);
            string txt = SolvaraAES.Instance.Decrypt(www.text, iv);
            if (Debug.isDebugBuild)
                Debug.Log("missionClaimEvent.php: " + txt);
			
            // The reply uses the event shape, so mission updates come in UpdateMissions instead of
            // NewMissions.
            var missionInfo = JsonConvert.DeserializeObject<ClaimEventMissionReturnData>(txt);
			
            List<RewardData> rewards = new List<RewardData>();
			
            // Units are applied and grouped by UnitNum exactly as in the daily claim.
            if (missionInfo.NewUnits != null && missionInfo.NewUnits.Length > 0)
            {
                for (int i = 0; i < missionInfo.NewUnits.Length; i++)
                {
                    PersistentDataController.Instance.User.Units.Add(missionInfo.NewUnits[i]);
                    PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(missionInfo.NewUnits[i].UnitNum);
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
					
                    bool handled = false;
                    for (int junk = 0; junk < rewards.Count; junk++)
                    {
                        if (rewards[junk].Params[0] == missionInfo.NewUnits[i].UnitNum)
                        {
                            rewards[junk].Qty += 1;
                            handled = true;
                            break;
                        }
                    }
					
                    if (!handled)
                    {
                        var reward = new RewardData();
                        reward.Type = missions[0].Reward.Type;
                        reward.Params = new int[] { missionInfo.NewUnits[i].UnitNum, (int)missionInfo.NewUnits[i].AttrType };
                        reward.Qty = 1;
                        rewards.Add(reward);
                    }
                }
            }
			
            // Shard counts build up in the user's map before each reward entry is made. A
            // non-numeric key makes int.Parse throw after that key's count has already been added.
            if (missionInfo.Shards != null && missionInfo.Shards.Count > 0)
            {
                foreach (KeyValuePair<string, int> shardAmt in missionInfo.Shards)
                {
                    string shardIdx = shardAmt.Key;
                    if (PersistentDataController.Instance.User.Shards.ContainsKey(shardIdx))
                        PersistentDataController.Instance.User.Shards[shardIdx] += shardAmt.Value;
                    else
                        PersistentDataController.Instance.User.Shards[shardIdx] = shardAmt.Value;
					
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Shard;
                    reward.Params = new int[] { int.Parse(shardIdx) };
                    reward.Qty = shardAmt.Value;
                    rewards.Add(reward);
                }
            }
			
            // Deltas are taken against the local totals before those are replaced, so each reward
            // quantity is what this claim changed.
            if (missionInfo.Currencies != null)
            {
                int netGems = missionInfo.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                int netCoins = missionInfo.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                int netOrbs = missionInfo.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;
                int netBoxSpace = missionInfo.Currencies.BoxSpace - PersistentDataController.Instance.User.Currencies.BoxSpace;
                int netStaminaGained = missionInfo.Currencies.Stamina - PersistentDataController.Instance.User.Currencies.Stamina;
                int netValorPointsGained = missionInfo.Currencies.ValorPoints - PersistentDataController.Instance.User.Currencies.ValorPoints;
                int netArenaTicketsGained = missionInfo.Currencies.ArenaTickets - PersistentDataController.Instance.User.Currencies.ArenaTickets;
				
                // Each total is overwritten unconditionally; an entry is added only when its delta
                // is positive.
                PersistentDataController.Instance.User.Currencies.BoxSpace = missionInfo.Currencies.BoxSpace;
                if (netBoxSpace > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.BoxSpace;
                    reward.Qty = netBoxSpace;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.Coins = missionInfo.Currencies.Coins;
                if (netCoins > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Coin;
                    reward.Qty = netCoins;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.Gems = missionInfo.Currencies.Gems;
                if (netGems > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Gem;
                    reward.Qty = netGems;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.Orbs = missionInfo.Currencies.Orbs;
                if (netOrbs > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Orb;
                    reward.Qty = netOrbs;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.Stamina = missionInfo.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = missionInfo.Currencies.LastStamRegen;
                if (netStaminaGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.Stamina;
                    reward.Qty = netStaminaGained;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.ArenaTickets = missionInfo.Currencies.ArenaTickets;
                PersistentDataController.Instance.User.Currencies.LastArenaTicketsRefresh = missionInfo.Currencies.LastArenaTicketsRefresh;
                if (netArenaTicketsGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.ArenaTicket;
                    reward.Qty = netArenaTicketsGained;
                    rewards.Add(reward);
                }
				
                PersistentDataController.Instance.User.Currencies.ValorPoints = missionInfo.Currencies.ValorPoints;
                if (netValorPointsGained > 0)
                {
                    var reward = new RewardData();
                    reward.Type = RewardData.RewardTypeEnum.ValorPoint;
                    reward.Qty = netValorPointsGained;
                    rewards.Add(reward);
                }
				
                // Only gems, orbs and coins reach the records, and their net values are added as
                // they are.
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += netGems;
                PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromMissions += netGems;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += netOrbs;
                PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromMissions += netOrbs;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += netCoins;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromMissions += netCoins;  
				
            }
			
            // Every event mission is flagged claimed whatever its progress. DailyMissionsClaimed
            // grows if the object is in the user's daily list; otherwise AchievementsClaimed
            // grows.
            for (int junk = 0; junk < missions.Length; junk++)
            {
                missions[junk].Claimed = true;
                if (PersistentDataController.Instance.User.DailyMissions.Contains(missions[junk]))
                    PersistentDataController.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
                else
                    PersistentDataController.Instance.User.Records.ServerUpdated.AchievementsClaimed += 1;
            }
			
            // Entries are matched by Id against EventMissions. Every matching slot is replaced and
            // an unmatched entry is appended, as in the daily merge.
            if (missionInfo.UpdateMissions != null && missionInfo.UpdateMissions.Length > 0)
            {
                for (int open = 0; open < missionInfo.UpdateMissions.Length; open++)
                {
                    bool handled = false;
                    for (int junk = 0; junk < PersistentDataController.Instance.User.EventMissions.Count; junk++)
                    {
                        if (PersistentDataController.Instance.User.EventMissions[junk].Id.Equals(missionInfo.UpdateMissions[open].Id))
                        {
                            PersistentDataController.Instance.User.EventMissions[junk] = missionInfo.UpdateMissions[open];
                            handled = true;
                        }
                    }
						
                    if (!handled)
                        PersistentDataController.Instance.User.EventMissions.Add(missionInfo.UpdateMissions[open]);
                }
            }
			
            // Only the shared event reports completion here, always with true.
            if (OnMissionListUpdateComplete != null)
                OnMissionListUpdateComplete(true, rewards);
			
            return true;
        });
    }


    /// <summary>
    /// Claims lifetime missions through achievementClaim.php; here the payload key is achieveIds
    /// rather than missionIds. Unlike the other claims, handling of the reply after the error
    /// checks runs in a try block. Any exception there is logged with the raw reply, reported
    /// through GA.API.Error when analytics are on, and passed to listeners as false with a null
    /// list. Changes applied before the exception stay in place.
    /// </summary>
    public void ClaimLifetimeMissionRewards(MissionData[] missions)
    {
        int[] missionIds = new int[missions.Length];
        for (int i = 0; i < missions.Length; i++)
            missionIds[i] = missions[i].Id;

        WWWForm form = new WWWForm();
        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);

        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        var mongoHash = new Hashtable();
        mongoHash["user"] = PersistentDataController.Instance.User.MongoId;
        mongoHash["achieveIds"] = missionIds;
        form.AddField("data", SolvaraAES.Instance.Encrypt(JsonConvert.SerializeObject(mongoHash), iv));
        form.AddField("iv", iv);

        string mongoClaimUrl = GameGlobals.WebServerAddr + "/achievementClaim.php";
        // Error replies are rejected with false as in the other claims. These checks sit outside
        // the try.
        WWWUtility.DialogIfUnsucessfulJob(mongoClaimUrl, form, true, true, delegate(WWW www) {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");
                return false;
            }

            // Decryption, parsing, int.Parse and all state updates run inside the try. A failure
            // in any of them lands in the catch instead of leaving the callback.
            try
            {
                if (Debug.isDebugBuild)
                    Debug.Log("achievementsClaim.php: " + www.text);
                string txt = SolvaraAES.Instance.Decrypt(www.text, iv);
                if (Debug.isDebugBuild)
                    Debug.Log("achievementsClaim.php: " + txt);
                var missionInfo = JsonConvert.DeserializeObject<ClaimMissionReturnData>(txt);

                List<RewardData> rewards = new List<RewardData>();

                if (missionInfo.NewUnits != null && missionInfo.NewUnits.Length > 0)
                {
                    for (int i = 0; i < missionInfo.NewUnits.Length; i++)
                    {
                        PersistentDataController.Instance.User.Units.Add(missionInfo.NewUnits[i]);
                        PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(missionInfo.NewUnits[i].UnitNum);
                        PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                        bool handled = false;
                        for (int junk = 0; junk < rewards.Count; junk++)
                        {
                            if (rewards[junk].Params[0] == missionInfo.NewUnits[i].UnitNum)
                            {
                                rewards[junk].Qty += 1;
                                handled = true;
                                break;
                            }
                        }

                        if (!handled)
                        {
                            var reward = new RewardData();
                            // As in the other claims, the unit reward type comes from missions[0].
                            reward.Type = missions[0].Reward.Type;
                            reward.Params = new int[] { missionInfo.NewUnits[i].UnitNum, (int)missionInfo.NewUnits[i].AttrType };
                            reward.Qty = 1;
                            rewards.Add(reward);
                        }
                    }
                }

                if (missionInfo.Shards != null && missionInfo.Shards.Count > 0)
                {
                    foreach (KeyValuePair<string, int> shardAmt in missionInfo.Shards)
                    {
                        string shardIdx = shardAmt.Key;
                        if (PersistentDataController.Instance.User.Shards.ContainsKey(shardIdx))
                            PersistentDataController.Instance.User.Shards[shardIdx] += shardAmt.Value;
                        else
                            PersistentDataController.Instance.User.Shards[shardIdx] = shardAmt.Value;

                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.Shard;
                        reward.Params = new int[] { int.Parse(shardIdx) };
                        reward.Qty = shardAmt.Value;
                        rewards.Add(reward);
                    }
                }

                if (missionInfo.Currencies != null)
                {
                    // Deltas against the local totals, taken before any total is replaced.
                    int netGems = missionInfo.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                    int netCoins = missionInfo.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                    int netOrbs = missionInfo.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;
                    int netBoxSpace = missionInfo.Currencies.BoxSpace - PersistentDataController.Instance.User.Currencies.BoxSpace;
                    int netStaminaGained = missionInfo.Currencies.Stamina - PersistentDataController.Instance.User.Currencies.Stamina;
                    int netValorPointsGained = missionInfo.Currencies.ValorPoints - PersistentDataController.Instance.User.Currencies.ValorPoints;
                    int netArenaTicketsGained = missionInfo.Currencies.ArenaTickets - PersistentDataController.Instance.User.Currencies.ArenaTickets;

                    // Same pattern as before: overwrite each total, and add an entry only for a
                    // positive delta.
                    PersistentDataController.Instance.User.Currencies.BoxSpace = missionInfo.Currencies.BoxSpace;
                    if (netBoxSpace > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.BoxSpace;
                        reward.Qty = netBoxSpace;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.Coins = missionInfo.Currencies.Coins;
                    if (netCoins > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.Coin;
                        reward.Qty = netCoins;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.Gems = missionInfo.Currencies.Gems;
                    if (netGems > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.Gem;
                        reward.Qty = netGems;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.Orbs = missionInfo.Currencies.Orbs;
                    if (netOrbs > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.Orb;
                        reward.Qty = netOrbs;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.Stamina = missionInfo.Currencies.Stamina;
                    PersistentDataController.Instance.User.Currencies.LastStamRegen = missionInfo.Currencies.LastStamRegen;
                    if (netStaminaGained > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.Stamina;
                        reward.Qty = netStaminaGained;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.ArenaTickets = missionInfo.Currencies.ArenaTickets;
                    PersistentDataController.Instance.User.Currencies.LastArenaTicketsRefresh = missionInfo.Currencies.LastArenaTicketsRefresh;
                    if (netArenaTicketsGained > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.ArenaTicket;
                        reward.Qty = netArenaTicketsGained;
                        rewards.Add(reward);
                    }

                    PersistentDataController.Instance.User.Currencies.ValorPoints = missionInfo.Currencies.ValorPoints;
                    if (netValorPointsGained > 0)
                    {
                        var reward = new RewardData();
                        reward.Type = RewardData.RewardTypeEnum.ValorPoint;
                        reward.Qty = netValorPointsGained;
                        rewards.Add(reward);
                    }

                    // Net values go to the records unchecked, as in the other claims.
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += netGems;
                    PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromMissions += netGems;
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += netOrbs;
                    PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromMissions += netOrbs;
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += netCoins;
                    PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromMissions += netCoins;
                }

                // Every lifetime mission passed in is flagged claimed. The counter is chosen by
                // membership in DailyMissions, as elsewhere.
                for (int junk = 0; junk < missions.Length; junk++)
                {
                    missions[junk].Claimed = true;
                    if (PersistentDataController.Instance.User.DailyMissions.Contains(missions[junk]))
                        PersistentDataController.Instance.User.Records.ServerUpdated.DailyMissionsClaimed += 1;
                    else
                        PersistentDataController.Instance.User.Records.ServerUpdated.AchievementsClaimed += 1;
                }

                // Returned entries merge into LifetimeMissions by Id: all matching slots are
                // replaced, and an unmatched entry is appended.
                if (missionInfo.NewMissions != null && missionInfo.NewMissions.Length > 0)
                {
                    for (int open = 0; open < missionInfo.NewMissions.Length; open++)
                    {
                        bool handled = false;
                        for (int junk = 0; junk < PersistentDataController.Instance.User.LifetimeMissions.Count; junk++)
                        {
                            if (PersistentDataController.Instance.User.LifetimeMissions[junk].Id.Equals(missionInfo.NewMissions[open].Id))
                            {
                                PersistentDataController.Instance.User.LifetimeMissions[junk] = missionInfo.NewMissions[open];
                                handled = true;
                            }
                        }

                        if (!handled)
                            PersistentDataController.Instance.User.LifetimeMissions.Add(missionInfo.NewMissions[open]);
                    }
                }

                // Fired only when the whole reply has been applied without an exception.
                if (OnMissionListUpdateComplete != null)
                    OnMissionListUpdateComplete(true, rewards);
            }
            catch
            {           
                // Logs the raw reply text, not the decrypted text.
                Debug.LogError(www.text);
                if (GameGlobals.ActivateAnalytics)
                    GA.API.Error.NewErrorEvent(GA_Error.SeverityType.error, "Error claiming mission: " + missions[0].Id);
                // Listeners get false and a null list, even if some units, shards or currencies
                // were already applied.
                if (OnMissionListUpdateComplete != null)
                    OnMissionListUpdateComplete(false, null);

                // The catch returns true, the same value as success, while the transport and
                // "error:" checks return false.
                return true;
            }

            return true;
        });
    }
}
