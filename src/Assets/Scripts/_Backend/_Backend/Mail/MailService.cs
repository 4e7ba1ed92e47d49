/*
 * Fetches the player's mailbox from the web server and claims selected mail, keeping the user
 * record in PersistentDataController in step with the server's replies. Both requests send the
 * build and restart version plus an AES-encrypted payload with a fresh initialization vector, and
 * they decrypt the reply with that same vector. RequestMailData replaces the stored mail list and
 * some currencies, records the pull time and raises OnMailboxChangeComplete. AcceptMail removes
 * the claimed mail at once and restores it if the call fails; otherwise it applies the granted
 * units, shards and currencies and turns the gains into a reward list passed to
 * OnMailAcceptComplete. Requests go through WWWUtility.RepeatIfUnsucessfulJob, which receives each
 * callback's boolean result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MailService : SolvaraMonoSingleton<MailService>
{
    /// <summary>
    /// A success flag plus the rewards granted; rewards is null for mailbox changes and for failed
    /// accepts.
    /// </summary>
    public delegate void OnCompleteHandler (bool success, List<RewardData> rewards);
    public event OnCompleteHandler OnMailboxChangeComplete;
    public event OnCompleteHandler OnMailAcceptComplete;

    [SerializeField]
    int _pullTimeSinceStartup=0;

    /// <summary>
    /// Returns the list held on the persistent user record, so changes made through it are seen by
    /// everything that reads that record.
    /// </summary>
    public List<MailData>    MailList
    {
        get
        {
            return SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail;
        }
    }

    public int PullTimeSinceStartup
    {
        get
        {
            // Takes the later of this service's pull and the user data pull, so a mail pull at 120
            // s and a user data pull at 300 s give 300.
            return Mathf.Max(_pullTimeSinceStartup, SolvaraMonoSingleton<UserDataService>.Instance.UserDataLastPulledTimeSinceStartup);
        }
    }

    void Start ()
    {
        // Keeps the service across scene loads.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Raises OnMailboxChangeComplete with success and no rewards.
    /// </summary>
    public void AddMail (MailData mail)
    {
        if (OnMailboxChangeComplete != null)
        {
            OnMailboxChangeComplete(true, null);
        }
    }

    public void RequestMailData ()
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log ("mailGet.php");
        }

        WWWForm form = new WWWForm ();

        form.AddField ("build"   , GameGlobals.Build.ToString());
        form.AddField ("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        // A new vector for each request. The callback captures it and decrypts the reply with this
        // same value.
        string              iv = SolvaraAES.Instance.GenerateEncryptionVectorString ();

        // Only the user id is encrypted; build and restart version travel as plain form fields.
        form.AddField ("user", SolvaraAES.Instance.Encrypt (SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId,iv));
        form.AddField ("iv", iv);

        string              url = GameGlobals.WebServerAddr + "/mailGet.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, form,
            (www) => {
                // A transport error, a reply starting with "error:", or a body that fails to
                // decrypt or parse returns false. Any of these leaves the mail, currencies, pull
                // time and events untouched.
                if (www.error != null)
                {
                    Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                    return false;
                }

                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.text  + "]!");
                    return false;
                }

                if (Debug.isDebugBuild)
                {
                    Debug.Log ("mail service: " + www.text);
                }

                GetMailReturnData           mailResult = null;

                try
                {
                    string                  decrypted = SolvaraAES.Instance.Decrypt (www.text, iv);

                    if (Debug.isDebugBuild)
                        Debug.Log ("mail service: " + decrypted);

                    mailResult = JsonConvert.DeserializeObject<GetMailReturnData> (decrypted);
                }
                catch(Exception exc)
                {
                    Debug.LogError ("Deserialistaion Error (" + exc.ToString () + ") on " + www.text);
                    return false;
                }

                if (mailResult != null)
                {
                    // A missing or empty mail array keeps the current list rather than clearing
                    // it; only a non-empty array replaces the list wholesale.
                    if (mailResult.Mail != null && mailResult.Mail.Length > 0)
                    {
                        MailList.Clear ();
                        MailList.AddRange (mailResult.Mail);
                    }

                    if (mailResult.Currencies != null)
                    {
                        // Only stamina, its regen timestamp and gems are taken from this reply;
                        // other currencies stay as they are.
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = mailResult.Currencies.Stamina;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = mailResult.Currencies.LastStamRegen;
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = mailResult.Currencies.Gems;
                    }
                }

                // Set even when the reply parsed to null, since that path still counts as a
                // completed pull. The value is truncated to whole seconds, so 95.7 becomes 95.
                _pullTimeSinceStartup = (int)Time.realtimeSinceStartup;

                if (OnMailboxChangeComplete != null)
                {
                    OnMailboxChangeComplete(true, null);
                }

                return true;
            });
    }

    public void AcceptMail (MailData[] mail)
    {
        // Ids for the server payload, in the same order as the mail array.
        string[]            mailIds = new string[mail.Length];

        for (int i = 0; i < mail.Length; i++)
        {
            mailIds[i] = mail[i].MongoId;
        }

        // Claimed items leave the local mailbox before the request goes out. Every failure path
        // below adds the same objects back, appending them at the end of the list rather than at
        // their former places.
        for (int i = 0; i < mail.Length; i++)
        {
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail.Remove(mail[i]);
        }

        WWWForm             form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField ("restarts", SolvaraMonoSingleton<PersistentDataController>.Instance.User.RestartVersion);

        string              iv = SolvaraAES.Instance.GenerateEncryptionVectorString ();
        
        // The braces below only group the assignments. The table is serialized to JSON and then
        // encrypted as the single data field.
        Hashtable           acceptMailHasTable = new Hashtable ();
        {
            acceptMailHasTable["user"]    = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
            acceptMailHasTable["mailIds"] = mailIds;
        }

        form.AddField("data", SolvaraAES.Instance.Encrypt (JsonConvert.SerializeObject (acceptMailHasTable), iv));
        form.AddField ("iv",  iv);

        string              url = GameGlobals.WebServerAddr + "/mailAccept.php";

        WWWUtility.RepeatIfUnsucessfulJob(url, form,
            (www) => {

                // Unlike RequestMailData, every failure here returns true, after re-adding the
                // mail and reporting false with no rewards.
                if (www.error != null)
                {
                    Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail.AddRange (mail);

                    if (OnMailAcceptComplete != null)
                    {
                        OnMailAcceptComplete(false, null);
                    }

                    return true;
                }

                if (www.text.StartsWith("error:"))
                {
                    Debug.LogError ("WWW call to [" + www.url + "] resulted in error [" + www.text  + "]!");
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail.AddRange (mail);

                    if (OnMailAcceptComplete != null)
                    {
                        OnMailAcceptComplete(false, null);
                    }

                    return true;
                }

                if (Debug.isDebugBuild)
                {
                    Debug.Log ("mail accept: " + www.text);
                }

                string              decrypted = string.Empty;

                try
                {
                    decrypted = SolvaraAES.Instance.Decrypt (www.text, iv);
                }
                catch
                {
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Mail.AddRange (mail);

                    if (OnMailAcceptComplete != null)
                    {
                        OnMailAcceptComplete(false, null);
                    }

                    return true;
                }
                
                if (Debug.isDebugBuild)
                {
                    Debug.Log ("mailAccept.php: " + decrypted);
                }

                // Unlike the decrypt step, this deserialization is outside any try block, so a
                // malformed body throws from inside the callback.
                AcceptMailReturnData            mailDecoded = JsonConvert.DeserializeObject<AcceptMailReturnData> (decrypted);

                // Rewards are collected in order: units first, then shards, then one entry for
                // each currency that rose.
                List<RewardData>                rewards = new List<RewardData> ();

                if (mailDecoded.NewUnits != null && mailDecoded.NewUnits.Length > 0)
                {
                    for (int i = 0; i < mailDecoded.NewUnits.Length; i++)
                    {
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Add(mailDecoded.NewUnits[i]);

                        // Each new unit is added to the owned list and counted in the lifetime
                        // total. The own-before record gets the unit number only if it is not
                        // already present.
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist (mailDecoded.NewUnits[i].UnitNum);
                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;

                        bool        foundInRewardsList = false;

                        // Units with the same UnitNum fold into one reward: two copies of unit 7
                        // give one entry with Qty 2, and the first copy's AttrType stays in
                        // Params[1].
                        for (int j = 0; j < rewards.Count; j++)
                        {
                            if (rewards[j].Params[0] == mailDecoded.NewUnits[i].UnitNum)
                            {
                                rewards[j].Qty++;
                                foundInRewardsList = true;
                                break;
                            }
                        }

                        if (!foundInRewardsList)
                        {
                            RewardData          addReward = new RewardData ();
                            // Every unit reward takes its Type from the first mail item passed in,
                            // whatever the other items carried.
                            addReward.Type = mail[0].Reward.Type;
                            addReward.Params = new int[2] { mailDecoded.NewUnits[i].UnitNum, (int)mailDecoded.NewUnits[i].AttrType };
                            addReward.Qty = 1; // reward the just newly unlocked
                            rewards.Add (addReward);
                        }
                    }
                }

                if (mailDecoded.Shards != null && mailDecoded.Shards.Count > 0)
                {
                    foreach (KeyValuePair<string, int> kvp in mailDecoded.Shards)
                    {
                        // Shard keys are unit numbers stored as strings, and their amounts are
                        // added onto any existing count. int.Parse below requires each key to be
                        // numeric.
                        string          unitNum = kvp.Key;

                        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards.ContainsKey (unitNum))
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] += kvp.Value;
                        }
                        else
                        {
                            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Shards[unitNum] = kvp.Value;
                        }

                        // Shard rewards are never merged: each key gives its own entry, with the
                        // granted amount as Qty.
                        RewardData  addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.Shard;
                        addReward.Params = new int[1] {int.Parse(unitNum)};
                        addReward.Qty = kvp.Value;
                        rewards.Add (addReward);
                    }
                }

                if (mailDecoded.Currencies != null)
                {
                    // All differences are taken before any local value is overwritten, because the
                    // assignments below replace the values they are measured against. For example,
                    // local gems 100 and server gems 130 give gemsDiff 30 and a Gem reward of 30.
                    int         gemsDiff = mailDecoded.Currencies.Gems - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems;
                    int         coinDiff = mailDecoded.Currencies.Coins - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins;
                    int         orbsDiff = mailDecoded.Currencies.Orbs - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs;
                    int         boxSpaceDiff = mailDecoded.Currencies.BoxSpace - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace;
                    int         stamDiff = mailDecoded.Currencies.Stamina - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
                    int         valorDiff = mailDecoded.Currencies.ValorPoints - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints;
                    int         arenaDiff = mailDecoded.Currencies.ArenaTickets - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets;

                    // The server's values replace the local ones whether they rose or fell; a
                    // reward is added only for a positive difference.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace = mailDecoded.Currencies.BoxSpace;
                    if (boxSpaceDiff > 0)
                    {
                        RewardData  addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.BoxSpace;
                        addReward.Qty = boxSpaceDiff;
                        rewards.Add (addReward);
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Coins = mailDecoded.Currencies.Coins;
                    if (coinDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.Coin;
                        addReward.Qty = coinDiff;
                        rewards.Add (addReward);
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems = mailDecoded.Currencies.Gems;
                    if (gemsDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.Gem;
                        addReward.Qty = gemsDiff;
                        rewards.Add (addReward);
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Orbs = mailDecoded.Currencies.Orbs;
                    if (orbsDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.Orb;
                        addReward.Qty = orbsDiff;
                        rewards.Add (addReward);
                    }

                    // LastStamRegen here, and LastArenaTicketsRefresh below, are copied from the
                    // server together with their counters.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina = mailDecoded.Currencies.Stamina;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastStamRegen = mailDecoded.Currencies.LastStamRegen;
                    if (stamDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.Stamina;
                        addReward.Qty = stamDiff;
                        rewards.Add (addReward);
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ArenaTickets = mailDecoded.Currencies.ArenaTickets;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.LastArenaTicketsRefresh = mailDecoded.Currencies.LastArenaTicketsRefresh;
                    if (arenaDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.ArenaTicket;
                        addReward.Qty = arenaDiff;
                        rewards.Add (addReward);
                    }

                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints = mailDecoded.Currencies.ValorPoints;
                    if (valorDiff > 0)
                    {
                        RewardData          addReward = new RewardData ();
                        addReward.Type = RewardData.RewardTypeEnum.ValorPoint;
                        addReward.Qty = valorDiff;
                        rewards.Add (addReward);
                    }

                    // These records add the raw differences, so a drop from 130 to 100 (diff -30)
                    // lowers the totals. Box space, stamina, arena tickets and valor points are
                    // not recorded here.
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalGemsGained += gemsDiff;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.GemsFromMail += gemsDiff;
                    
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbsDiff;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.OrbsFromMail += orbsDiff;
                    
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinDiff;
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.CoinsFromMail += coinDiff;
                }

                // Reached only after a successful decrypt; rewards is empty when nothing was
                // granted and no currency rose.
                if (OnMailAcceptComplete != null)
                {
                    OnMailAcceptComplete(true, rewards);
                }

                return true;
            });
    }

    /// <summary>
    /// Shape of the decrypted mailGet.php JSON; fields the server leaves out stay null.
    /// </summary>
    public class GetMailReturnData
    {
        public MailData[]                       Mail;
        public UserCurrencies                   Currencies;
    }

    /// <summary>
    /// Shape of the decrypted mailAccept.php JSON; Shards maps unit-number strings to amounts.
    /// </summary>
    public class AcceptMailReturnData
    {
        public UserUnitData[]                   NewUnits;
        public UserCurrencies                   Currencies;
        public Dictionary<string, int>          Shards;
    }
}
