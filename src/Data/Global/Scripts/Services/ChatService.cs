/*
 * Polls a chat server over HTTP from a coroutine, keeps a rolling, capped list of chat messages
 * and raises events for listeners. Start waits for persistent data to be ready, then launches
 * ConstantGetCoroutine, which calls Get on a channel and waits _waitTime seconds after each reply
 * before calling it again. Get and SendAndGet each post AES-encrypted JSON with its IV and handle
 * the reply in a callback. That callback handles errors, bans and connection notices, unescapes
 * messages, trims the list to MaxMsgStored and raises OnChannelUpdate. The channel, connection
 * state, message list, HeadMsgIdx and the _isGetting flag are shared by these callbacks. A
 * DisableChatTillTime later than the server time makes Get, SendAndGet, InsertMsg and the
 * coroutine stop at their first check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

public class ChatService : SolvaraMonoSingleton<ChatService>
{
    #region Class Definitions

    /// <summary>
    /// One chat line, either deserialized from a server reply or built locally; locally built
    /// messages leave MicroTS at 0.
    /// </summary>
    [Serializable]
    public class ChatMessage
    {
        public string Msg;
        public string Sender;
        public float MicroTS;
        public ChatMessageTypeEnum Type;
    }

    /// <summary>
    /// Shape of a server reply; Msgs may be null and is checked before use, and IsNewConn chooses
    /// between JustConnected and Connected.
    /// </summary>
    public class ReturnData
    {
        public List<ChatMessage> Msgs;
        public bool IsNewConn;
    }

    #region Enums
    /// <summary>
    /// Starts as Disconnected. Each parsed reply sets JustConnected or Connected, and an "error"
    /// reply sets it back to Disconnected.
    /// </summary>
    public enum ConnectionStateEnum
    {
        JustConnected,
        Connected,
        Disconnected
    }

    public enum ChatMessageTypeEnum
    {
        /// <summary>
        /// Numbering starts at 1, so the later members run from 2 to 7.
        /// </summary>
        Channel = 1,
        Whisper,
        Broadcast,
        ServerBroadcast,
        System,
        UnitBroadcast,
        ServerBroadcastWOverlay
    }

    #endregion
    #endregion

    #region Scene References
    
    // Public delegate events
    public Action OnChannelUpdate;
    /// <summary>
    /// Raised for each ServerBroadcastWOverlay message before Regex.Unescape runs on it, so
    /// listeners get the text still escaped.
    /// </summary>
    public Action<ChatMessage> OnSystemBroadcast;
    /// <summary>
    /// Raised after a "banned:" reply has written the new DisableChatTillTime.
    /// </summary>
    public Action OnChatBan;

    #endregion

    #region State

    /// <summary>
    /// Set by Get before its request and cleared in each branch of its callback. The polling loop
    /// waits on it, so only one poll runs at a time.
    /// </summary>
    private bool _isGetting;

    private ConnectionStateEnum _conState = ConnectionStateEnum.Disconnected;
    /// <summary>
    /// -1 means no reply has set a channel yet; UnitBroadcast does nothing while it is negative.
    /// </summary>
    private int _curChannel = -1;

    /// <summary>
    /// Cap on stored messages, applied after each reply's messages are appended.
    /// </summary>
    public readonly int MaxMsgStored = 100;
    private List<ChatMessage> _messages = new List<ChatMessage>(100);

    /// <summary>
    /// Seconds between the end of one poll and the start of the next.
    /// </summary>
    private float _waitTime = 1;
    #endregion

    #region Accessors
    public ConnectionStateEnum ConnectionState { get { return _conState; } }
    public int Channel { get { return _curChannel; } }
    public List<ChatMessage> Messages { get { return _messages; } }
    /// <summary>
    /// Grows by the number of messages trimmed from the front of Messages, so it counts everything
    /// dropped so far.
    /// </summary>
    public int HeadMsgIdx { get; set; }
    #endregion

    #region State Initializers

    /// <summary>
    /// Start this instance.
    /// </summary>
    IEnumerator Start()
    {
		DontDestroyOnLoad(gameObject);
		// ConstantGetCoroutine reads User and UserPref, so it must not start before this flag is
		// set.
		while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}

		StartCoroutine(ConstantGetCoroutine());
    }
    #endregion

    #region Constant Receive

    private IEnumerator ConstantGetCoroutine()
    {
	    // While chat is disabled the coroutine ends here and no polling loop runs.
	    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
	    {
            yield break;
	    }
        float t = 0;
		int channel = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastChatChannel;
		// With no saved channel, the language enum's numeric value is used, clamped to
		// 1..MaxChatChannel; for example, 0 becomes 1, and 7 with a MaxChatChannel of 5 becomes 5.
		if (channel <= 0)
		{
			channel = Mathf.Clamp((int)SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage, 1, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel);
		}
        Get(channel);
        
	    // Lets the first request finish before the loop starts, checking about once a second.
	    while (_isGetting)
	    {
            yield return new WaitForSeconds(1);
        }
         
        while(true)
        {
			// If the first Get failed, _curChannel is still -1 and the clamp turns it into channel
			// 1.
			Get(Mathf.Clamp(_curChannel, 1, SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel));
            while (_isGetting)
            {
                yield return new WaitForSeconds(1);
            }

            // Reset Wait Timer
            t = 0;
            // Counts in unscaled time, so a timeScale of 0 does not stop polling.
            while(t < _waitTime)
            {
				t += Time.unscaledDeltaTime;
                yield return null;                
            }
        }       
    }

	public void UnitBroadcast(UserUnitData userUnitData, UserUnitChatBroadcastType type)
	{
        if (_conState == ConnectionStateEnum.Disconnected || _curChannel < 0)
        {
            return;
        }
		UserUnitChatBroadcast userUnitChatBroadcast = new UserUnitChatBroadcast();
		userUnitChatBroadcast.Type = type;
		userUnitChatBroadcast.UserName = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
		userUnitChatBroadcast.UserUnit = userUnitData;

        // The serialized broadcast is sent as the message text. Get and SendAndGet later turn \"
        // back into quotes for this type.
        SendAndGet(JsonConvert.SerializeObject(userUnitChatBroadcast), _curChannel, ChatMessageTypeEnum.UnitBroadcast);
	}

    #endregion


    #region Services

    public void Get(int channel)
    {
	    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
	    {
		    return;
	    }
        // Must be set before the request, because the polling loop waits on it.
        _isGetting = true;

        WWWForm form = new WWWForm();
        // A new IV is made for each request and sent in plain text next to the data encrypted with
        // it.
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

		Hashtable callParams = new Hashtable(2);
        callParams["user"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId;
        callParams["userName"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
        callParams["channel"] = channel;

        // Finalised Data
        string data = JsonConvert.SerializeObject(callParams);
        form.AddField("data", SolvaraAES.Instance.Encrypt(data, iv));

        // Construct URL
        string reqCommand = GameGlobals.ChatServerAddr + "/" + "chatGet.php";

        WWWUtility.RepeatIfUnsucessfulJob(reqCommand, form, (www) =>
        {
	        // A transport error only logs and clears the flag; connection state and channel stay
	        // as they were.
	        if (www.error != null)
	        {
	            Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
	            _isGetting = false;
                return true;
	        }
            // An "error" reply marks the connection lost and tells listeners, without touching the
            // stored messages.
            if (www.text.StartsWith("error"))
            {
                _conState = ConnectionStateEnum.Disconnected;

                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Call to " + www.url + " failed: " + www.text);
                }

                if (OnChannelUpdate != null)
                {
                    OnChannelUpdate();
                }
                _isGetting = false;
                return true;
            }
			if (www.text.StartsWith("banned:"))
			{
				// Every non-digit is removed and the rest is parsed, so "banned:12345" gives
				// 12345. If nothing parses or the value overflows an int, TryParse writes 0.
				int.TryParse(Regex.Replace(www.text, "[^0-9]", string.Empty), out SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime);
				if (OnChatBan != null)
				{
					OnChatBan();
				}
				_isGetting = false;
				return true;
			}
			string raw = www.text;
            // Any other reply text is treated as JSON for ReturnData.
            ReturnData res = JsonConvert.DeserializeObject<ReturnData>(raw);

            _conState = res.IsNewConn ? ConnectionStateEnum.JustConnected : ConnectionStateEnum.Connected;

            // A notice is added when the channel changes or the server reports a new connection;
            // on the first reply, _curChannel is -1, so a notice always appears.
            if (_curChannel != channel || res.IsNewConn)
            {
                string connMsg = string.Empty;
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
                {
                    connMsg = "已连线至频道" + channel;

                }
                else
                {
                    connMsg = "Connected to channel " + channel;
                }
				_messages.Add(
				    new ChatMessage()
				    {
				        Msg = connMsg,
				        Sender = "System",
				        Type = ChatMessageTypeEnum.System
				    }
				    );
            }
            // Updated only after the comparison above, which needs the old channel.
            _curChannel = channel;
            if (res.Msgs != null)
            {
                for (var i = 0; i < res.Msgs.Count; i++)
                {
                    if (res.Msgs[i].Type == ChatMessageTypeEnum.UnitBroadcast)
                    {
                        // Unit broadcasts carry escaped JSON quotes, which become plain quotes
                        // before the general unescape.
                        res.Msgs[i].Msg = res.Msgs[i].Msg.Replace("\\\"", "\"");
                    }
                    else if (res.Msgs[i].Type == ChatMessageTypeEnum.ServerBroadcastWOverlay)
                    {
                        if (OnSystemBroadcast != null)
                        {
                            OnSystemBroadcast(res.Msgs[i]);
                        }
                    }
                    // Applied to every message, turning escapes such as \n into real characters.
                    res.Msgs[i].Msg = Regex.Unescape(res.Msgs[i].Msg);
                }
                _messages.AddRange(res.Msgs);
                // Example: 95 stored plus 10 received makes 105, so HeadMsgIdx grows by 5 and the
                // oldest 5 are removed.
                if (_messages.Count > MaxMsgStored)
                {
                    HeadMsgIdx += _messages.Count - MaxMsgStored;
                    _messages.RemoveRange(0, _messages.Count - MaxMsgStored);
                }
            }

            _isGetting = false;
            if (OnChannelUpdate != null)
            {
                OnChannelUpdate();
            }

            return true;

        });

    }

    /// <summary>
    /// Sends a message and takes back new messages in one call. whisperIds is serialized as null
    /// for non-whisper messages.
    /// </summary>
    public void SendAndGet(string msg, int channel, ChatMessageTypeEnum chatType = ChatMessageTypeEnum.Channel, string[] whisperIds = null)
    {
	    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
	    {
		    return;
	    }
        WWWForm form = new WWWForm();
        string iv = SolvaraAES.Instance.GenerateEncryptionVectorString();
        form.AddField("iv", iv);

		Hashtable callParams = new Hashtable(3);
		callParams["userName"] = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name;
		callParams["msg"] = msg;
		callParams["whisperList"] = whisperIds;
		callParams["chatType"] = chatType;
        callParams["channel"] = channel;

        // Finalised data
        string data = JsonConvert.SerializeObject(callParams);
        form.AddField("data", SolvaraAES.Instance.Encrypt(data, iv));

        // Construct URL
        string reqCommand = GameGlobals.ChatServerAddr + "/" + "chatSendNGet.php";
        WWWUtility.RepeatIfUnsucessfulJob(reqCommand, form, (www) =>
        {
            if (www.error != null)
            {
                Debug.LogError("WWW call to [" + www.url + "] resulted in error [" + www.error + "]!");
                // A transport error here leaves all state and _isGetting unchanged.
                return false;
            }
            if (www.text.StartsWith("error"))
            {
                _conState = ConnectionStateEnum.Disconnected;

                if (Debug.isDebugBuild)
                {
                    Debug.LogError("Call to " + www.url + " failed: " + www.text);
                }

                if (OnChannelUpdate != null)
                {
                    OnChannelUpdate();
                }

                return true;
            }
			if (www.text.StartsWith("banned:"))
			{
				int.TryParse(Regex.Replace(www.text, "[^0-9]", string.Empty), out SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime);
				if (OnChatBan != null)
				{
					OnChatBan();
				}
				return true;
			}
			string raw = www.text;
            ReturnData res = JsonConvert.DeserializeObject<ReturnData>(raw);

            _conState = res.IsNewConn ? ConnectionStateEnum.JustConnected : ConnectionStateEnum.Connected;

            // Same connection-notice rule as in Get.
            if (_curChannel != channel || res.IsNewConn)
            {
                string connMsg = string.Empty;
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified)
                {
                    connMsg = "已连线至频道" + channel;

                }
                else
                {
                    connMsg = "Connected to channel " + channel;
                }
                _messages.Add(
                    new ChatMessage()
                    {
                        Msg = connMsg,
                        Sender = "System",
                        Type = ChatMessageTypeEnum.System
                    }
                    );
            }

            _curChannel = channel;
            // The sender's own whisper is put first in the reply's list, labelled with the first
            // recipient, so whisperIds needs at least one entry.
            if (whisperIds != null) // Add locally first
            {
                if (res.Msgs == null)
                {
                    res.Msgs = new List<ChatMessage>();
                }
                res.Msgs.Insert(0, new ChatMessage()
                {
                    Msg = msg,
                    Sender = "To: " + whisperIds[0],
                    Type = ChatMessageTypeEnum.Whisper
                });
            }

            // Same unescaping, broadcast event and trimming as in Get.
            if (res.Msgs != null)
            {
                for (var i = 0; i < res.Msgs.Count; i++)
                {
                    if (res.Msgs[i].Type == ChatMessageTypeEnum.UnitBroadcast)
                    {
                        res.Msgs[i].Msg = res.Msgs[i].Msg.Replace("\\\"", "\"");
                    }
                    else if (res.Msgs[i].Type == ChatMessageTypeEnum.ServerBroadcastWOverlay)
                    {
                        if (OnSystemBroadcast != null)
                        {
                            OnSystemBroadcast(res.Msgs[i]);
                        }
                    }
                    res.Msgs[i].Msg = Regex.Unescape(res.Msgs[i].Msg);
                }
                _messages.AddRange(res.Msgs);
                if (_messages.Count > MaxMsgStored)
                {
                    HeadMsgIdx += _messages.Count - MaxMsgStored;
                    _messages.RemoveRange(0, _messages.Count - MaxMsgStored);
                }
            }

            _isGetting = false;
            if (OnChannelUpdate != null)
            {
                OnChannelUpdate();
            }

            return true;

        });

    }

    /// <summary>
    /// Adds a message locally without sending it. It does no trimming, so the list can pass
    /// MaxMsgStored until the next reply with messages.
    /// </summary>
    public void InsertMsg(string sender, string msg, ChatMessageTypeEnum chatType = ChatMessageTypeEnum.Channel)
    {
	    if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
	    {
		    return;
	    }
        _messages.Add(
            new ChatMessage()
            {
                Msg = msg,
                Sender = sender,
                Type = chatType
            }
            );
        if (OnChannelUpdate != null)
        {
            OnChannelUpdate();
        }
    }
    #endregion

}
