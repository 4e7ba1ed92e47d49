/*
 * Runs the chat overlay: a collapsed bar whose header shows the newest message, a full frame with
 * a scrolling list and fields for the message, whisper target and channel, a user-detail popup,
 * and a timed announcement banner. Start waits for persistent data and may hide the object when
 * there is no logged-in user in the core game scene or while chat is disabled. It then wires the
 * buttons and subscribes to ChatService's update, broadcast and ban events, which OnDestroy
 * removes. The list is rebuilt from ChatService.Messages into a pool of cloned scroll items that
 * grows as needed. Channel text is checked here before ChatService.SendAndGet is called.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

public class ChatInterface : SolvaraMonoSingleton<ChatInterface>
{
    [SerializeField] private Transform _chatBarTransform;
    [SerializeField] private tk2dUIItem _openChatBtn;
    
    [SerializeField] private tk2dUIItem _backBtn;
    [SerializeField] private ChatPanelScrollItem _headerText;
    [SerializeField] private GameObject _fullDisplayGO;
    [SerializeField] private Transform _lowerAnchorTransform;
    [SerializeField] private tk2dUIScrollableArea _scroller;
    [SerializeField] private Transform _scrollerContentTransform;
    [SerializeField] private ChatPanelScrollItem _scrollItemTemplate;
    [SerializeField] private SolvaraInputField _channelField;
    [SerializeField] private UnityEngine.UI.Text _channelFieldPlaceholderText;
    [SerializeField] private InputField _targetField;
    [SerializeField] private Text _targetFieldPlaceholderText;
    [SerializeField] private SolvaraInputField _messageField;
    [SerializeField] private UnityEngine.UI.Text _messageFieldlaceholderText;
    /// <summary>
    /// Pool of row views, indexed by ring slot rather than by message order. Views are cloned from
    /// the template as needed and are never destroyed.
    /// </summary>
    private readonly List<ChatPanelScrollItem> _scrollItems = new List<ChatPanelScrollItem>(100);
    /// <summary>
    /// Touch keyboard of whichever field last changed. The message and channel fields share it, and
    /// it is set to null after its text is read when an edit completes.
    /// </summary>
    private TouchScreenKeyboard _keyboard;
    /// <summary>
    /// Set once the layout has been adjusted to the screen shape, so the 285-unit shift is applied
    /// only once.
    /// </summary>
    private bool _isSet;
    /// <summary>
    /// Running vertical offset used while UpdateBody stacks rows; its final value becomes the
    /// scroll content length.
    /// </summary>
    private float _nxtScrollItemSpacing;
    
    [SerializeField] private GameObject _userDetailGO;
    [SerializeField] private UnitStatsPane _unitsStatsPane;
    [SerializeField] private TMPro.TextMeshPro _userDetailNameText;
    [SerializeField] private TMPro.TextMeshPro _userDetailLvlText;
    [SerializeField] private tk2dUIItem _friendRequestBtn;
    [SerializeField] private tk2dUIItem _whisperBtn;
    [SerializeField] private tk2dUIItem _copyNameBtn;
    [SerializeField] private tk2dUIItem _userDetailBackBtn;
    [SerializeField] private GameObject _announcementGO;
    [SerializeField] private Text _announcementText;
    /// <summary>
    /// Last user fetched by DisplayUserInfo. The friend, whisper and copy-name buttons do nothing
    /// while this is null.
    /// </summary>
    private FriendData _displayedFriendData;
    /// <summary>
    /// Server timestamps of recent channel sends, oldest first, kept as a sliding window for the
    /// spam limit.
    /// </summary>
    private readonly List<int> _lastMsgSentTime = new List<int>(10);
    /// <summary>
    /// Time at which the announcement banner hides; 0 means no close coroutine is pending.
    /// </summary>
    private float _closeAnnounmcenemtTime;
    private Job _closeAnnouncementJob;
    public bool IsFullFrameShowing
    {
        get
        {
            return this._fullDisplayGO.activeSelf;
        }
    }
    /// <summary>
    /// The order matters: activate the frame, apply the one-time screen-shape adjustment, rebuild
    /// the rows, and only then pin the view to the newest message.
    /// </summary>
    public void OpenFullFrame()
    {
        this._fullDisplayGO.SetActive(true);
        this.SetAspectRatioHeight();
        this.UpdateBody();
        this._scroller.SetScrollPercentWithoutEvent(1f);
    }
    
    /// <summary>
    /// Works as a two-step back: if the user-detail popup is open, only the popup closes, and a
    /// second call closes the frame.
    /// </summary>
    public void CloseFullFrame()
    {
        if (this._userDetailGO.gameObject.activeSelf)
        {
            this._userDetailGO.gameObject.SetActive(false);
            return;
        }
        this._fullDisplayGO.SetActive(false);
    }
    
    public void SetWhisperTarget(string target)
    {
        this._targetField.text = target;
    }
    
    /// <summary>
    /// The lookup is asynchronous. The result is stored even when null, which makes the detail
    /// buttons do nothing, and the popup opens only if the user has a leader unit.
    /// </summary>
    public void DisplayUserInfo(string userName)
    {
        SolvaraMonoSingleton<UserDataService>.Instance.GetUserDetails(userName, delegate(FriendData friendData)
        {
            this._displayedFriendData = friendData;
            if (friendData == null)
            {
                return;
            }
            UserUnitData leaderUnit = this._displayedFriendData.LeaderUnit;
            if (leaderUnit != null)
            {
                this._userDetailGO.SetActive(true);
                UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(leaderUnit.UnitNum);
                this._unitsStatsPane.UpdateUIWithAddition(localGameUnitData, friendData.LeaderUnit, 0, 0f, 0f, 0f, 0f);
                this._userDetailNameText.text = friendData.Name;
                this._userDetailLvlText.text = "Lv " + friendData.CalculateCurLvl();
            }
        });
    }
    
    private IEnumerator Start()
    {
        // Polls each frame until persistent data is ready, because the user record and language
        // pack are read below.
        while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
        {
            yield return null;
        }
        
        // In the core game scene, chat is hidden for users with no MongoId. In Arena or Duel modes
        // the bar is moved down 75 units.
        if (Application.loadedLevelName.Equals("CoreGameScene"))
        {
            if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId))
            {
                base.gameObject.SetActive(false);
                yield break;
            }
            
            if (CoreGameManager.Setup.GameMode == GameModeEnum.Arena || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
            {
                Vector3 pos = this._chatBarTransform.localPosition;
                pos.y -= 75f;
                this._chatBarTransform.localPosition = pos;
            }
        }
        
        // A DisableChatTillTime later than the current server time hides the chat object.
        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisableChatTillTime > SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
        {
            base.gameObject.SetActive(false);
        }
        
        this._openChatBtn.OnClick += this.OpenFullFrame;
        this._backBtn.OnClick += delegate
        {
            this._fullDisplayGO.SetActive(false);
        };
        
        this._friendRequestBtn.OnClick += delegate
        {
            if (this._displayedFriendData == null)
            {
                return;
            }
            // Checks active friends, then requests waiting on the other player, then requests
            // waiting on this user. The first match shows a dialog and returns, so no second
            // request is sent.
            for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; i++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[i].MongoId.Equals(this._displayedFriendData.MongoId))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friend Request", "This player is already a friend of yours.", "Ok", null, true, false);
                    return;
                }
            }
            for (int j = 0; j < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count; j++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval[j].MongoId.Equals(this._displayedFriendData.MongoId))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friend Request", "You have already sent a request to this player previously.", "Ok", null, true, false);
                    return;
                }
            }
            for (int k = 0; k < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count; k++)
            {
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval[k].MongoId.Equals(this._displayedFriendData.MongoId))
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friend Request", "This player is already awaiting your friend request.", "Ok", null, true, false);
                    return;
                }
            }
            Debug.Log(this._displayedFriendData.Name);
            SolvaraMonoSingleton<UserDataService>.Instance.FriendSearchAndAdd(this._displayedFriendData.Name, delegate
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friend Request", "Request sent!", "Ok", null, true, false);
            });
        };
        
        this._whisperBtn.OnClick += delegate
        {
            if (this._displayedFriendData == null)
            {
                return;
            }
            this.SetWhisperTarget(this._displayedFriendData.Name);
            // The popup is hidden after a 0.2 second delay through ContinuationManager rather than
            // at once.
            ContinuationManager.Add(0.2f, delegate
            {
                this._userDetailGO.SetActive(false);
            });
        };
        
        // The copy-name button is optional. The name goes into the static host-name strings of
        // both panels and, if either panel is showing, straight into its input.
        if (this._copyNameBtn)
        {
            this._copyNameBtn.OnClick += delegate
            {
                if (this._displayedFriendData == null)
                {
                    return;
                }
                CoOpPanel.HostNameInputString = this._displayedFriendData.Name;
                LiveDuelPanel.HostNameInputString = this._displayedFriendData.Name;
                if (SolvaraMonoSingletonPanel<CoOpPanel>.Reference != null && SolvaraMonoSingletonPanel<CoOpPanel>.Reference.IsShowing)
                {
                    SolvaraMonoSingletonPanel<CoOpPanel>.Instance.HostNameInput.Text = this._displayedFriendData.Name;
                }
                if (SolvaraMonoSingletonPanel<LiveDuelPanel>.Reference != null && SolvaraMonoSingletonPanel<LiveDuelPanel>.Reference.IsShowing)
                {
                    SolvaraMonoSingletonPanel<LiveDuelPanel>.Instance.HostNameInput.Text = this._displayedFriendData.Name;
                }
            };
        }
        
        this._userDetailBackBtn.OnClick += delegate
        {
            this._userDetailGO.SetActive(false);
        };
        
        // Each of these three subscriptions is removed again in OnDestroy.
        SolvaraMonoSingleton<ChatService>.Instance.OnChatBan += this.HandleChatBan;
        SolvaraMonoSingleton<ChatService>.Instance.OnChannelUpdate += this.HandleChatUpdate;
        SolvaraMonoSingleton<ChatService>.Instance.OnSystemBroadcast += this.HandleAnnouncement;
        this._messageField.onEndEdit.AddListener(this.OnInputTextEditComplete);
        this._targetField.onEndEdit.AddListener(this.OnTargetTextEditComplete);
        this._channelField.onEndEdit.AddListener(this.OnChannelTextEditComplete);
		this._messageField.onValueChange.AddListener(this.OnMessageTextValueChange);
        this._channelField.onValueChange.AddListener(this.OnChannelTextValueChange);
        // Placeholders are translated in place, so from here on they hold the language pack's
        // text.
        this._targetFieldPlaceholderText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(this._targetFieldPlaceholderText.text);
        this._messageFieldlaceholderText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(this._messageFieldlaceholderText.text);
        // Fills the header and channel placeholder for messages the service already holds.
        this.HandleChatUpdate();
    }
    
    private void UpdateBody()
    {
        // Rows are laid out top to bottom starting from offset 0, and each row is placed at minus
        // the running offset.
        this._nxtScrollItemSpacing = 0f;
        for (int i = 0; i < SolvaraMonoSingleton<ChatService>.Instance.Messages.Count; i++)
        {
            this.UpdateScrollItem(i);
        }
        this._scroller.ContentLength = this._nxtScrollItemSpacing;
    }
    
    private void UpdateScrollItem(int rowIdx)
    {
        // The message is read by row, but the view used is the ring slot (row + HeadMsgIdx) modulo
        // MaxMsgStored. For example, with 100 stored and head 95, row 10 uses view 5. If the slot
        // is at or past the message count, its view is hidden when one exists.
        int itemIdx = (rowIdx + SolvaraMonoSingleton<ChatService>.Instance.HeadMsgIdx) % SolvaraMonoSingleton<ChatService>.Instance.MaxMsgStored;
        if (itemIdx >= SolvaraMonoSingleton<ChatService>.Instance.Messages.Count)
        {
            if (itemIdx < this._scrollItems.Count)
            {
                this._scrollItems[itemIdx].gameObject.SetActive(false);
            }
            return;
        }
        // Grows the pool until the slot exists. The template is deactivated first so each clone
        // starts inactive until it is filled.
        while (this._scrollItems.Count <= itemIdx)
        {
            this._scrollItemTemplate.gameObject.SetActive(false);
            Vector3 position = this._scrollItemTemplate.transform.position;
            ChatPanelScrollItem newScrollItem = Instantiate(this._scrollItemTemplate, position, Quaternion.identity) as ChatPanelScrollItem;
            newScrollItem.transform.parent = this._scrollerContentTransform;
            this._scrollItems.Add(newScrollItem);
        }
        ChatPanelScrollItem scrollItem = this._scrollItems[itemIdx];
        scrollItem.gameObject.SetActive(true);
        scrollItem.UpdateUI(SolvaraMonoSingleton<ChatService>.Instance.Messages[rowIdx], -1);
        Vector3 localPosition = scrollItem.transform.localPosition;
        localPosition.y = -this._nxtScrollItemSpacing;
        scrollItem.transform.localPosition = localPosition;
        // Each row moves the offset down by its body text's preferred height plus a 9-unit gap, so
        // rows of different heights stack without overlapping.
        this._nxtScrollItemSpacing += scrollItem.BodyText.preferredHeight + 9f;
    }
    
    protected override void OnDestroy()
    {
        // Reference is checked first, so nothing is unsubscribed when the service no longer
        // exists.
        if (SolvaraMonoSingleton<ChatService>.Reference != null)
        {
            SolvaraMonoSingleton<ChatService>.Instance.OnChannelUpdate -= this.HandleChatUpdate;
            SolvaraMonoSingleton<ChatService>.Instance.OnSystemBroadcast -= this.HandleAnnouncement;
            SolvaraMonoSingleton<ChatService>.Instance.OnChatBan -= this.HandleChatBan;
        }
        base.OnDestroy();
    }
    
    /// <summary>
    /// Runs once. On screens whose height-to-width ratio is under 1.75, such as 1.33 for a 4:3
    /// portrait view, the lower anchor moves up 285 units and the visible scroll area shrinks by
    /// the same amount.
    /// </summary>
    private void SetAspectRatioHeight()
    {
        if (this._isSet)
        {
            return;
        }
        this._isSet = true;
        if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width < 1.75f)
        {
            Vector3 localPosition = this._lowerAnchorTransform.localPosition;
            localPosition.y += 285f;
            this._lowerAnchorTransform.localPosition = localPosition;
            this._scroller.VisibleAreaLength -= 285f;
        }
    }
    
    private void HandleChatUpdate()
    {
        // Updates are skipped while the scene-transition overlay is showing.
        if (SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Reference != null && SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Reference.IsShowing)
        {
            return;
        }
        
        if (this._headerText == null)
        {
            return;
        }
        
		if (SolvaraMonoSingleton<ChatService>.Instance.Messages.Count > 0)
		{
			// The header shows only the newest message and passes 32 to UpdateUI; with no messages
			// it is updated with null.
			ChatService.ChatMessage message = SolvaraMonoSingleton<ChatService>.Instance.Messages[SolvaraMonoSingleton<ChatService>.Instance.Messages.Count - 1];
			this._headerText.UpdateUI(message, 32);
		}
		else
		{
			this._headerText.UpdateUI(null, -1);
		}
		
        if (this._fullDisplayGO.activeSelf)
        {
            // Records whether the view was near the bottom (above 0.95) before the rebuild. New
            // messages then keep it pinned to the end, while a user reading older lines is not
            // moved.
            bool wasScrolledToEnd = this._scroller.Value > 0.95f;
            this.UpdateBody();
            if (wasScrolledToEnd)
            {
                this._scroller.SetScrollPercentWithoutEvent(1f);
            }
        }
        
        // Set on every update so the placeholder follows the current channel number.
        this._channelFieldPlaceholderText.text = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("Channel " + SolvaraMonoSingleton<ChatService>.Instance.Channel);
    }
    
    private void HandleAnnouncement(ChatService.ChatMessage announcement)
    {
        if (SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance != null && SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.IsShowing)
        {
            return;
        }
        this._announcementGO.SetActive(true);
        // The text is wrapped in the colour markup indexed by the message type.
        this._announcementText.text = ChatPanelScrollItem.ColorMarkups[(int)announcement.Type] + announcement.Msg + ChatPanelScrollItem.EndColorMarkup;
        // Only one close coroutine runs at a time. The first announcement starts it with a
        // deadline 5 seconds away; later announcements while it is pending only move the deadline
        // to 5 seconds from now.
        if (this._closeAnnounmcenemtTime <= 0f)
        {
            this._closeAnnounmcenemtTime = Time.timeSinceLevelLoad + 5f;
            base.StartCoroutine(this.CloseAnnouncementCoroutine());
            return;
        }
        this._closeAnnounmcenemtTime = Time.timeSinceLevelLoad + 5f;
    }
    
    private void HandleChatBan()
    {
        base.StartCoroutine(this.AnnounceBanAndDisableChatCoroutine());
    }
    
    private IEnumerator AnnounceBanAndDisableChatCoroutine()
    {
        // Shows the ban through the normal banner, waits until the banner has hidden, and then
        // deactivates the whole chat object.
        HandleAnnouncement(new ChatService.ChatMessage
        {
            Msg = "You Have Been Banned From Chat",
            Sender = "Admin",
            Type = ChatService.ChatMessageTypeEnum.ServerBroadcast
        });
        
        while (GameObjectExtensions.GetActive(this._announcementGO))
        {
            yield return null;
        }
        base.gameObject.SetActive(false);
    }
    
    private IEnumerator CloseAnnouncementCoroutine()
    {
        while (Time.timeSinceLevelLoad < this._closeAnnounmcenemtTime)
        {
            yield return null;
        }
        this._announcementGO.SetActive(false);
        // Resetting to 0 lets the next announcement start a new close coroutine.
        this._closeAnnounmcenemtTime = 0f;
    }
    
    public void OnInputTextEditComplete(string text)
    {
        // If the event system is already switching selection, the edit is dropped and the field
        // and any keyboard text are emptied.
        if (UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
        {
            this._messageField.text = string.Empty;
            if (this._keyboard != null)
            {
                this._keyboard.text = string.Empty;
            }
            return;
        }
        // On touch devices the text is taken from the keyboard captured in
        // OnMessageTextValueChange, and the reference is then cleared.
        if (this._keyboard != null && TouchScreenKeyboard.isSupported)
        {
            text = this._keyboard.text;
            this._keyboard = null;
        }
        // Newlines are removed first, so text made only of line breaks counts as empty and is not
        // sent.
        text = text.Replace("\n", string.Empty);
        if (string.IsNullOrEmpty(text))
        {
            return;
        }
        if (string.IsNullOrEmpty(this._targetField.text))
        {
            // Removes send times more than 5 below the current server timestamp, then records this
            // attempt before the checks below, so rejected messages also count. A sixth attempt
            // inside the window is refused.
            while (this._lastMsgSentTime.Count > 0 && this._lastMsgSentTime[0] < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - 5)
            {
                this._lastMsgSentTime.RemoveAt(0);
            }
            this._lastMsgSentTime.Add(SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp);
            if (text.Length > 256)
            {
                SolvaraMonoSingleton<ChatService>.Instance.InsertMsg("System", "Your message is too long.", ChatService.ChatMessageTypeEnum.System);
                return;
            }
            if (this._lastMsgSentTime.Count > 5)
            {
                SolvaraMonoSingleton<ChatService>.Instance.InsertMsg("System", "Please do not spam the chat.", ChatService.ChatMessageTypeEnum.System);
                return;
            }
            // A message is refused only when it contains both a '<' and a '>'.
            if (text.IndexOf('<') >= 0 && text.IndexOf('>') >= 0)
            {
                SolvaraMonoSingleton<ChatService>.Instance.InsertMsg("System", "Your message has invalid characters.", ChatService.ChatMessageTypeEnum.System);
                return;
            }
            string promoCode = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GeneratePromoCode();
            // Spaces are removed before searching, so a referral code split by spaces is still
            // caught.
            if (!string.IsNullOrEmpty(promoCode) && text.Replace(" ", string.Empty).IndexOf(promoCode) >= 0)
            {
				SolvaraMonoSingleton<ChatService>.Instance.InsertMsg("System", "Please do not post your referral code in the chat.", ChatService.ChatMessageTypeEnum.System);
                return;
            }
            SolvaraMonoSingleton<ChatService>.Instance.SendAndGet(text, SolvaraMonoSingleton<ChatService>.Instance.Channel, ChatService.ChatMessageTypeEnum.Channel, null);
        }
        else
        {
            // When a whisper target is set, the length, rate, markup and referral checks are
            // skipped, and the target is passed as the only recipient.
            SolvaraMonoSingleton<ChatService>.Instance.SendAndGet(text, SolvaraMonoSingleton<ChatService>.Instance.Channel, ChatService.ChatMessageTypeEnum.Whisper, new string[]
            {
                this._targetField.text
            });
        }
        // Reached only after a send; every early return above leaves the text in the field.
        this._messageField.text = string.Empty;
    }
    
    public void OnTargetTextEditComplete(string text)
    {
        // The typed name is cleared only when selection is switching; otherwise it stays as the
        // whisper target.
        if (UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
        {
            this._targetField.text = string.Empty;
        }
    }
    
    private void OnChannelTextEditComplete(string text)
    {
        if (UnityEngine.EventSystems.EventSystem.current.alreadySelecting)
        {
            this._channelField.text = string.Empty;
            if (this._keyboard != null)
            {
                this._keyboard.text = string.Empty;
            }
            return;
        }
        if (this._keyboard != null && TouchScreenKeyboard.isSupported)
        {
            text = this._keyboard.text;
            this._keyboard = null;
        }
        // Non-numeric input or the current channel just clears the field. A number outside 1 to
        // MaxChatChannel also posts a system message.
        int channel = 0;
        if (!int.TryParse(text, out channel))
        {
            this._channelField.text = string.Empty;
            return;
        }
        if (channel == SolvaraMonoSingleton<ChatService>.Instance.Channel)
        {
            this._channelField.text = string.Empty;
            return;
        }
        if (channel > SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel || channel < 1)
        {
            SolvaraMonoSingleton<ChatService>.Instance.InsertMsg("System", "Only channels 1 to " + SolvaraMonoSingleton<PersistentDataController>.Instance.User.MaxChatChannel + " is allowed.", ChatService.ChatMessageTypeEnum.System);
            this._channelField.text = string.Empty;
            return;
        }
        this._channelField.text = string.Empty;
        // Requests the new channel from ChatService and saves it as the last chat channel in the
        // user preferences.
        SolvaraMonoSingleton<ChatService>.Instance.Get(channel);
        SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastChatChannel = channel;
    }

    /// <summary>
    /// Captures the channel field's keyboard so OnChannelTextEditComplete can read its text.
    /// </summary>
    private void OnChannelTextValueChange(string text)
    {
        if (TouchScreenKeyboard.isSupported)
        {
            this._keyboard = this._channelField.Keyboard;
        }
    }
    
    /// <summary>
    /// Captures the message field's keyboard so OnInputTextEditComplete reads from it, replacing
    /// any keyboard captured from the channel field.
    /// </summary>
    private void OnMessageTextValueChange(string text)
    {
        if (TouchScreenKeyboard.isSupported)
        {
            this._keyboard = this._messageField.Keyboard;
        }
    }
}
