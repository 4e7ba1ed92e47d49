/*
 * Keeps the client's shop catalogue and runs every gem, coin and valor purchase against the game's
 * web server, then copies the server's answer into the user record held by
 * PersistentDataController. Each request builds a WWWForm with the build number, the user's
 * restart version and a fresh IV. Where there is a payload, it is JSON encrypted with that same
 * IV. The reply is decrypted with the same IV and deserialized. The two catalogue lists are filled
 * once the user has a server id, and purchases report back through per-call callbacks plus two
 * shared events.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// Stays alive across scene loads and holds the catalogue lists that every caller reads through the
/// properties below.
/// </summary>
public class ShopService : SolvaraMonoSingleton<ShopService>
{
    private List<ValorShopItem> _valorShopItems; //list of shop valor items pulled from the server

    private List<CoinShopItem> _coinShopItems; //list of shop coin items pulled from the server
    

    public List<ValorShopItem> ValorShopItems
    {
        get { return _valorShopItems; }
    }

    public List<CoinShopItem> CoinShopItems
    {
        get { return _coinShopItems; }
    }

    /// <summary>
    /// Both lists must be non-null, so this stays false until both catalogue pulls have succeeded.
    /// A server reply of JSON "[]" gives an empty list, which still counts as pulled.
    /// </summary>
    public bool IsDataPulled
    {
        get { return _valorShopItems != null && _coinShopItems != null; }
    }

    /// <summary>
    /// Listeners get a success flag and a message. The three gem purchases (stamina, arena tickets,
    /// box space) raise it with true and an empty message.
    /// </summary>
    public delegate void OnTransactionCompleteDelegate(bool success, string msg);
    /// <summary>
    /// Raised only on the success paths of the stamina, arena ticket and box space purchases. Coin
    /// and valor item purchases report only through their own callbacks.
    /// </summary>
    public event OnTransactionCompleteDelegate OnTransactionComplete;

    /// <summary>
    /// Raised only by ReviveTeam: false with the raw "insufficient..." text when the server
    /// refuses, true on success.
    /// </summary>
    public event OnTransactionCompleteDelegate OnReviveTeamComplete;

    protected override void Awake()
    {
        base.Awake();

        // Marks the whole object so Unity does not destroy it when a new scene loads; the cached
        // lists and event subscribers persist with it.
        DontDestroyOnLoad(this);
    }

    /// <summary>
    /// Unity runs an IEnumerator Start as a coroutine. Both loops below poll once per frame, so the
    /// catalogue requests go out only after persistent data is loaded and the user has a server id.
    /// </summary>
    IEnumerator Start()
    {
        while (!PersistentDataController.Instance.IsInitialised)
        {
            //wait until we are initialised
            yield return null;
        }

        // The coin purchase and the paid requests all send this MongoId, so the catalogue is not
        // fetched before it exists.
        while (string.IsNullOrEmpty(PersistentDataController.Instance.User.MongoId))
        {
            yield return null;
        }

        // Both pulls are started back to back without waiting; each fills its own list from its
        // own callback, in whichever order the replies arrive.
        PullValorShopItems();
        
        PullCoinsShopItems();
    }

    /// <summary>
    /// Clears only the valor list, so IsDataPulled turns false until it is fetched again. It then
    /// restarts Start, which waits for the same conditions and issues both pulls again.
    /// </summary>
    public void Reset()
    {
        _valorShopItems = null;
        StartCoroutine(Start());
    }

    /// <summary>
    /// Fetches the coin shop catalogue into _coinShopItems; onComplete, if given, gets true after
    /// the list is stored and false on a transport error or an "error:" reply.
    /// </summary>
    public void PullCoinsShopItems(Action<bool> onComplete = null)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        // The IV is sent in plain form and kept in this closure, because the same value is needed
        // to decrypt the reply below.
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var addr = GameGlobals.WebServerAddr + "/shopCoinsItemsList.php";

        WWWUtility.RepeatIfUnsucessfulJob(addr, form, www =>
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
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("shopCoinsItemsList.php: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("shopCoinsItemsList.php: " + decryptedMessage);

            // Replaces the whole list on each successful pull; earlier entries are not merged.
            _coinShopItems = JsonConvert.DeserializeObject<List<CoinShopItem>>(decryptedMessage);

            if (onComplete != null)
            {
                onComplete(true);
            }

            return true;
        });
    }

    
    /// <summary>
    /// Buys a coin shop item for the current user. The server's answer carries the full new
    /// currency totals, and the local record is overwritten with them rather than adjusted by the
    /// price.
    /// </summary>
    public void PurchaseCoinShopItem(CoinShopItem item, Action<bool> onComplete = null)
    {
        var itemId = item.ItemId;

        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        // The user id and item id travel only inside the encrypted "data" field, encrypted with
        // the same IV sent in the form.
        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["itemId"] = itemId;

        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        var addr = GameGlobals.WebServerAddr + "/shopBuyCoinItem.php";

        // Purchases go through DialogIfUnsucessfulJob instead of the repeating job used for
        // catalogue pulls. The two true flags and the boolean the callback returns are handed to
        // that helper as they stand.
        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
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
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("shopBuyValorItem.php: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("shopBuyValorItem.php: " + decryptedMessage);

            // The coin purchase reply is read with the valor reply type; only its Currencies part
            // is used here.
            var ret = JsonConvert.DeserializeObject<ValorItemPurchaseReturnData>(decryptedMessage);


            // If the reply has no Currencies block, local balances and records stay as they were,
            // but onComplete still reports true.
            if (ret.Currencies != null)
            {
                // Each difference is the server's new total minus the local total, taken before
                // the overwrite below. For example, 100 local coins and 150 from the server give
                // coinsDiff 50; a spend gives a negative difference that lowers the gained totals.
                var gemsDiff = ret.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                var coinsDiff = ret.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                var orbsDiff = ret.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;

                // Copies every currency field from the server, including ValorPoints, Stamina and
                // LastStamRegen, so the local record matches the server after the purchase.
                PersistentDataController.Instance.User.Currencies.BoxSpace = ret.Currencies.BoxSpace;
                PersistentDataController.Instance.User.Currencies.Coins = ret.Currencies.Coins;
                PersistentDataController.Instance.User.Currencies.ValorPoints = ret.Currencies.ValorPoints;
                PersistentDataController.Instance.User.Currencies.Gems = ret.Currencies.Gems;
                PersistentDataController.Instance.User.Currencies.Orbs = ret.Currencies.Orbs;
                PersistentDataController.Instance.User.Currencies.Stamina = ret.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = ret.Currencies.LastStamRegen;

                // Gained totals grow by the differences computed above; coin gains are also
                // counted under CoinsFromPurchases.
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += gemsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromPurchases += coinsDiff;
            }


            if (onComplete != null)
            {
                onComplete(true);
            }

            // Analytics run after onComplete, so a callback that throws would stop these events
            // from being sent.
            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Design.NewEvent("Coin Item Purchase: " + itemId);
                Mixpanel.SendEvent("Coin Item Purchase", new string[] { "Item", "Cost" }, new object[] { itemId, item.Price });
            }

            return true;
        });
    }

    /// <summary>
    /// Fetches the valor shop catalogue into _valorShopItems, with the same request shape, error
    /// handling and callback contract as the coin pull.
    /// </summary>
    public void PullValorShopItems(Action<bool> onComplete = null)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var addr = GameGlobals.WebServerAddr + "/shopValorItemsList.php";

        WWWUtility.RepeatIfUnsucessfulJob(addr, form, www =>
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
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false);
                }

                return true;
            }
           
            if (Debug.isDebugBuild)
                Debug.Log("shopValorItemsList.php: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("shopValorItemsList.php: " + decryptedMessage);

            // Overwrites the whole valor list; Reset depends on this to turn IsDataPulled true
            // again.
            _valorShopItems = JsonConvert.DeserializeObject<List<ValorShopItem>>(decryptedMessage);

            if (onComplete != null)
            {
                onComplete(true);
            }
           
            return true;
        });
    }


    /// <summary>
    /// Buys a valor shop item. New units, currency totals and the per-item purchase record are
    /// updated locally, and onComplete gets true plus the decoded reply, or false and null on
    /// failure.
    /// </summary>
    public void PurchaseValorItem(ValorShopItem item, Action<bool, ValorItemPurchaseReturnData> onComplete = null)
    {
        var itemId = item.ItemId;

        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["itemId"] = itemId;

        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        var addr = GameGlobals.WebServerAddr + "/shopBuyValorItem.php";

        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                if (onComplete != null)
                {
                    onComplete(false, null);
                }

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false, null);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("shopBuyValorItem.php: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("shopBuyValorItem.php: " + decryptedMessage);

            var ret = JsonConvert.DeserializeObject<ValorItemPurchaseReturnData>(decryptedMessage);

            // Each unit the server granted is appended to the user's units. Its unit number is
            // noted in the owned-before record, and the lifetime unit count goes up by one per
            // unit.
            if (ret.NewUnits != null && ret.NewUnits.Length > 0)
            {
                for (int i = 0; i < ret.NewUnits.Length; i++)
                {
                    PersistentDataController.Instance.User.Units.Add(ret.NewUnits[i]);
                    PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(ret.NewUnits[i].UnitNum);
                    PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
                }
            }

            // Same difference-then-overwrite order as the coin purchase; here the gains are also
            // split into per-currency valor shop totals.
            if (ret.Currencies != null)
            {
                var gemsDiff = ret.Currencies.Gems - PersistentDataController.Instance.User.Currencies.Gems;
                var coinsDiff = ret.Currencies.Coins - PersistentDataController.Instance.User.Currencies.Coins;
                var orbsDiff = ret.Currencies.Orbs - PersistentDataController.Instance.User.Currencies.Orbs;

                PersistentDataController.Instance.User.Currencies.BoxSpace = ret.Currencies.BoxSpace;
                PersistentDataController.Instance.User.Currencies.Coins = ret.Currencies.Coins;
                PersistentDataController.Instance.User.Currencies.ValorPoints = ret.Currencies.ValorPoints;
                PersistentDataController.Instance.User.Currencies.Gems = ret.Currencies.Gems;
                PersistentDataController.Instance.User.Currencies.Orbs = ret.Currencies.Orbs;
                PersistentDataController.Instance.User.Currencies.Stamina = ret.Currencies.Stamina;
                PersistentDataController.Instance.User.Currencies.LastStamRegen = ret.Currencies.LastStamRegen;

                PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsGained += gemsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalOrbsGained += orbsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.TotalCoinsGained += coinsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.GemsFromValorShop += gemsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.OrbsFromValorShop += orbsDiff;
                PersistentDataController.Instance.User.Records.ServerUpdated.CoinsFromValorShop += coinsDiff;
            }

            // The current arena period is stored as the season of this purchase.
            var season = ArenaService.Instance.Period;

            // Purchase records are keyed by item id. A repeat buy increments the count and moves
            // the season forward, for example count 2 becomes 3.
            if (PersistentDataController.Instance.User.ValorShopPurchases.ContainsKey(itemId))
            {
                var r = PersistentDataController.Instance.User.ValorShopPurchases[itemId];
                r.LastPurchaseSeason = season;
                r.PurchaseCount++;
            }
            else
            {
                // A first purchase creates the record with count 1 and the current season.
                PersistentDataController.Instance.User.ValorShopPurchases[itemId] = new ValorShopPurchaseRecord
                {
                    LastPurchaseSeason = season,
                    PurchaseCount = 1
                };
            }

            // The caller gets the decoded reply itself, after all local state has been updated.
            if (onComplete != null)
            {
                onComplete(true, ret);
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Design.NewEvent("Valor Item Purchase: " + itemId);
                Mixpanel.SendEvent("Valor Item Purchase", new string[] { "Item", "Cost" }, new object[] { itemId, item.Price });
            }

            return true;
        });
    }
   
    /// <summary>
    /// Decoded server reply for an item purchase. NewUnits and Currencies may be null, and the code
    /// above checks both before use.
    /// </summary>
    public class ValorItemPurchaseReturnData
    {
        public UserUnitData[] NewUnits;
        public UserCurrencies Currencies;
        public string DialogTitle;
        public string DialogMessage;
    }

    /// <summary>
    /// Spends gems to refill stamina. On success the local currencies take the server's values, and
    /// both onComplete and OnTransactionComplete fire. On failure onComplete gets false with the
    /// response text.
    /// </summary>
    public void PurchaseStaminaRestore(Action<bool, string> onComplete = null)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;

        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        var addr = GameGlobals.WebServerAddr + "/shopRestoreStam.php";

        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("Restore Stam Call: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("Restore Stam Call: " + decryptedMessage);

            // The reply is a bare UserCurrencies. Only box space, coins, gems, orbs and stamina
            // are copied; other currency fields keep their local values.
            var ret = JsonConvert.DeserializeObject<UserCurrencies>(decryptedMessage);
            
            //set new values
            PersistentDataController.Instance.User.Currencies.BoxSpace = ret.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = ret.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = ret.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = ret.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = ret.Stamina;

            // Gem spending is recorded with the fixed GameGlobals.StaminaRefillCost, not with a
            // difference taken from the server's totals.
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.StaminaRefillCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRefreshStamina +=
                GameGlobals.StaminaRefillCost;

            if (onComplete != null)
            {
                onComplete(true, string.Empty);
            }

            // Fired after the per-call callback, so listeners run only after the caller's own
            // handling.
            if (OnTransactionComplete != null)
            {
                OnTransactionComplete(true, string.Empty);
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Business.NewEvent("Stamina", "Gem", GameGlobals.StaminaRefillCost);
                Mixpanel.SendEvent("UseGem", new string[] { "Type" }, new object[] { "Stamina" });
            }

            return true;
        });
    }

    /// <summary>
    /// Spends gems to restore arena tickets, with the same flow as the stamina refill.
    /// </summary>
    public void PurchaseArenaTicketRestore(Action<bool, string> onComplete = null)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;

        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        var addr = GameGlobals.WebServerAddr + "/shopRestoreArenaTickets.php";

        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("Restore ArenaTix Call: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log("Restore ArenaTix Call: " + decryptedMessage);

            var ret = JsonConvert.DeserializeObject<UserCurrencies>(decryptedMessage);

            //set new values
            PersistentDataController.Instance.User.Currencies.BoxSpace = ret.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = ret.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = ret.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = ret.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = ret.Stamina;
            // This is the only purchase that also copies ArenaTickets from the server's reply.
            PersistentDataController.Instance.User.Currencies.ArenaTickets = ret.ArenaTickets;

            // Spending is recorded with GameGlobals.ArenaStaminaRefillCost under the arena-ticket
            // total.
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.ArenaStaminaRefillCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRefreshArenaTickets +=
                GameGlobals.ArenaStaminaRefillCost;


            if (onComplete != null)
            {
                onComplete(true, string.Empty);
            }

            if (OnTransactionComplete != null)
            {
                OnTransactionComplete(true, string.Empty);
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Business.NewEvent("ArenaTickets", "Gem", GameGlobals.ArenaStaminaRefillCost);
                Mixpanel.SendEvent("UseGem", new string[] { "Type" }, new object[] { "ArenaTickets" });
            }

            return true;
        });
    }


    /// <summary>
    /// Spends gems to enlarge the unit box. The new BoxSpace and the other currencies come from the
    /// server's reply.
    /// </summary>
    public void PurchaseBoxSpace(Action<bool, string> onComplete = null)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

        var data = new Dictionary<string, string>();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        
        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        var addr = GameGlobals.WebServerAddr + "/shopBoxSpace.php";

        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                if (onComplete != null)
                {
                    onComplete(false, www.text);
                }

                return true;
            }

            if (Debug.isDebugBuild)
                Debug.Log("Buy Box Space php: " + www.text);

            //decrypt message
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);
            
            if (Debug.isDebugBuild)
                Debug.Log("Buy Box Space php: " + decryptedMessage);

            var ret = JsonConvert.DeserializeObject<UserCurrencies>(decryptedMessage);

            //set new values
            PersistentDataController.Instance.User.Currencies.BoxSpace = ret.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = ret.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = ret.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = ret.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = ret.Stamina;

            // Spending is recorded with the fixed GameGlobals.BoxExpandCost.
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += GameGlobals.BoxExpandCost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToExpandInventory +=
                GameGlobals.BoxExpandCost;



            if (onComplete != null)
            {
                onComplete(true, string.Empty);
            }

            if (OnTransactionComplete != null)
            {
                OnTransactionComplete(true, string.Empty);
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Business.NewEvent("BoxSpace", "Gem", GameGlobals.BoxExpandCost);
                Mixpanel.SendEvent("UseGem", new string[] { "Type" }, new object[] { "BoxSpace" });
            }

            return true;
        });
    }

    /// <summary>
    /// Pays gems to revive the team in the current stage. The mode, stage, game instance, starting
    /// team and revive count go to the server, and the outcome is reported only through
    /// OnReviveTeamComplete.
    /// </summary>
    public void ReviveTeam(CoreGameSetup setup)
    {
        var form = new WWWForm();

        form.AddField("build", GameGlobals.Build.ToString());
        form.AddField("restarts", PersistentDataController.Instance.User.RestartVersion);
        // The IV is generated first so it can encrypt the payload; it is added to the form after
        // "data" and reused to decrypt the reply.
        var iv = SolvaraAES.Instance.GenerateEncryptionVectorString();

        // A Hashtable is used so values of mixed types (strings, ids, the unit list, a number)
        // serialize into one JSON object.
        var data = new Hashtable(5);
        data["mode"] = setup.GameMode.ToString();
        data["user"] = PersistentDataController.Instance.User.MongoId;
        data["stage"] = setup.StageId;
        data["gameId"] = setup.GameInstanceId;
        data["team"] = setup.Team1StartingUnits;
        data["reviveCount"] = setup.ReviveCount.Value;
        var dataString = JsonConvert.SerializeObject(data);
        form.AddField("data", SolvaraAES.Instance.Encrypt(dataString, iv));

        form.AddField("iv", iv);

        var addr = GameGlobals.WebServerAddr + "/stageRevive.php";

        WWWUtility.DialogIfUnsucessfulJob(addr, form, true, true, www =>
        {
            if (Debug.isDebugBuild)
                Debug.Log(www.text);

            // A transport error or an "error:" reply is only logged here; no callback or event
            // fires for those.
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");

                return false;
            }
            else if (www.text.StartsWith("error:"))
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.text + "]!");

                return true;
            }
            else if (www.text.StartsWith("insufficient"))
            {
                // A reply starting "insufficient" is a refusal that is checked before decryption;
                // listeners get false with that text.
                if (OnReviveTeamComplete != null)
                {
                    OnReviveTeamComplete(false, www.text);
                }

                return true;
            }

            // Only replies that passed the three checks above are decrypted.
            var decryptedMessage = SolvaraAES.Instance.Decrypt(www.text, iv);

            if (Debug.isDebugBuild)
                Debug.Log(decryptedMessage);

            var ret = JsonConvert.DeserializeObject<UserCurrencies>(decryptedMessage);

            //set new values
            PersistentDataController.Instance.User.Currencies.BoxSpace = ret.BoxSpace;
            PersistentDataController.Instance.User.Currencies.Coins = ret.Coins;
            PersistentDataController.Instance.User.Currencies.Gems = ret.Gems;
            PersistentDataController.Instance.User.Currencies.Orbs = ret.Orbs;
            PersistentDataController.Instance.User.Currencies.Stamina = ret.Stamina;
            
            // The gem cost is recomputed locally from the revive count that was sent, so the
            // recorded spend depends on ReviveCost agreeing with the server.
            var cost = GameGlobals.ReviveCost(setup.ReviveCount.Value);
            PersistentDataController.Instance.User.Records.ServerUpdated.TotalGemsUsed += cost;
            PersistentDataController.Instance.User.Records.ServerUpdated.GemsUsedToRetryStages += cost;


            // On success listeners get true with the raw response text, not the decrypted one.
            if (OnReviveTeamComplete != null)
            {
                OnReviveTeamComplete(true, www.text);
            }

            if (GameGlobals.ActivateAnalytics)
            {
                GA.API.Business.NewEvent("ReviveTeam", "Gem", cost);
                Mixpanel.SendEvent("UseGem", new string[] { "Type", "Cost" }, new object[] { "ReviveTeam", cost });
            }

            return true;
        });

    }
}





/// <summary>
/// Plain data pairing a unit number with a flag. [Serializable] lets Unity's serializer store it in
/// serialized fields.
/// </summary>
[Serializable]
public class SummonHighlightsData
{
    public int UnitNum;
    public bool IncreasedRates;
}
