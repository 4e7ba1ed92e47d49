/*
 * Shows a scrollable list of the player's social entries in one of several modes: active friends,
 * pending requests, or a pick list of friends and strangers to bring into battle. AnimateIn wires
 * buttons and service events once, sets the title and counter for the current Mode, and refreshes
 * the scroll area. The scroll area then calls HandleOnUpdateScrollItem for each visible row, which
 * sends the row to the renderer for the current Mode. Row button clicks go to mode-specific
 * handlers, which call UserDataService or open other panels. Data-change events from
 * UserDataService redraw the rows while the panel is showing.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;

public class FriendListPanel : NonStackablePanel<FriendListPanel> {
  /// <summary>
  /// Chooses the row renderer, the title and the click behaviour. Facebook sets a title but has no
  /// row renderer, so rows are not filled in that mode.
  /// </summary>
  public enum DisplayTypeEnum {
    SelectFriendForBattle,
    FriendsView,
    Requests,
    Facebook
  }

  [SerializeField]
  private tk2dUIItem _skipBtn;
  [SerializeField]
  private TextMeshPro _titleTextMesh;
  [SerializeField]
  private tk2dUIQuickScrollableArea _quickScrollArea;
  [SerializeField]
  private GameObject _friendCountGO;
  [SerializeField]
  private TextMeshPro _friendCountTextMesh;
  [SerializeField]
  private GameObject _sendFriendReceiveOrbsTemplate;
  /// <summary>
  /// Set on the first AnimateIn so that button, scroll and service subscriptions are added only
  /// once for the panel's lifetime.
  /// </summary>
  private bool _isInitalised;
  private DisplayTypeEnum _mode;

  /// <summary>
  /// Friends and strangers merged and ordered for the battle pick mode. It is rebuilt by
  /// SortViewingList on each AnimateIn in that mode and cleared in AnimateOut.
  /// </summary>
  private List<FriendData> _sortedAllyList = new List<FriendData>();

  /// <summary>
  /// Holds the friend picked for removal while the confirm dialog is open. It is cleared by either
  /// dialog button.
  /// </summary>
  private FriendData _userToUnFriend;

  /// <summary>
  /// Text colour for battle-pick rows whose friend is still resting.
  /// </summary>
  private static readonly Color _grey = new Color(0.67f, 0.67f, 0.67f, 1.0f);

  public DisplayTypeEnum Mode {
    get {
      return _mode;
    }

    // Resetting the scroll to the top without raising an event means a mode switch starts at the
    // first row. It does not trigger a row refresh; AnimateIn does that.
    set {
      _mode = value;
      _quickScrollArea.ScrollableArea.SetScrollPercentWithoutEvent(0.0f);
    }
  }

  public List<FriendData> FriendDatasToDisplay {
    get;
    set;
  }

  /// <summary>
  /// Reads Mode to pick the title, counter and data, so Mode must be set before this is called.
  /// </summary>
  public override void AnimateIn(float offset = 0.0f) {
    base.AnimateIn(offset);

    if (!_isInitalised) {
      _isInitalised = true;
      // The handlers capture each pooled scroll item once. A row's click then acts on whatever
      // AssociatedFriendData the renderer last gave that item, not on a fixed row index.
      _backBtn.OnClick += HandleBackBtnOnClick;
      _skipBtn.OnClick += HandleSkipSelectAllyOnClick;

      _quickScrollArea.Initialise();
      _quickScrollArea.OnUpdateScrollItem += HandleOnUpdateScrollItem;

      for (int idx = 0; idx < _quickScrollArea.ScrollListItemInstances.Length; ++idx) {
        FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances[idx] as FriendListPanelScrollItem;
        scrollItem.MainBtn.OnClick += () => HandleScrollItemMainBtnClick(scrollItem);
        scrollItem.Btn1.OnClick += () => HandleScrollItemBtn1Click(scrollItem);
        scrollItem.Btn2.OnClick += () => HandleScrollItemBtn2Click(scrollItem);
      }

      SolvaraMonoSingleton<UserDataService>.Instance.OnFriendDataChanged += HandleOnFriendDataChanged;
      SolvaraMonoSingleton<UserDataService>.Instance.OnSendFriendOrbComplete += HandleOnSendFriendOrbComplete;

      // Tall screens get a longer visible scroll area. For example, 1920/1080 ≈ 1.78 exceeds 1.75
      // and adds 270. This sits inside the one-time guard so the extra length is not added again
      // on later openings.
      if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
        _quickScrollArea.ScrollableArea.VisibleAreaLength += 270;
      }
    }

    // Battle pick mode shows the skip button. HandleCutsceneUnitSelectionIfAny may override this
    // below.
    _skipBtn.gameObject.SetActive(Mode == DisplayTypeEnum.SelectFriendForBattle);

    if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
      _titleTextMesh.text = "SELECT ALLY";
      _friendCountGO.SetActive(false);
      // The sorted list must be built before the cutscene check, because that check may replace
      // its contents, and before RefreshContent reads it.
      this.SortViewingList();
      HandleCutsceneUnitSelectionIfAny();
    } else if (Mode == DisplayTypeEnum.Facebook) {
      _titleTextMesh.text = "FACEBOOK";
      _friendCountGO.SetActive(false);
    } else if (Mode == DisplayTypeEnum.Requests) {
      _titleTextMesh.text = "REQUESTS";

      // Friend data is pulled again only when the last pull is more than 15 seconds old, measured
      // on the real-time clock. This stops repeated openings from calling the service each time.
      if (Time.realtimeSinceStartup - SolvaraMonoSingleton<UserDataService>.Instance.FriendDataLastPulledTimeSinceStartup > 15.0f) {
        SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList();
      }

      _friendCountGO.SetActive(false);
    } else {
      _titleTextMesh.text = "FRIENDS";

      if (Time.realtimeSinceStartup - SolvaraMonoSingleton<UserDataService>.Instance.FriendDataLastPulledTimeSinceStartup > 15.0f) {
        SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList();
      }

      _friendCountGO.SetActive(true);
      // Counter shows active friends over the limit, for example "12/50".
      _friendCountTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count.ToString() + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.FriendLimit;
    }

    // Passing true redraws every visible row through HandleOnUpdateScrollItem with the Mode and
    // data set above.
    _quickScrollArea.RefreshContent(true);
  }

  private void HandleCutsceneUnitSelectionIfAny() {
    // For stage id "1-16-6", and only while that stage is not in StagesCleared, the pick list is
    // replaced by one built-in entry and skip is hidden. Any other stage re-enables skip.
    if (SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData.Id.Equals("1-16-6") && 
        !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey("1-16-6")) {
      _sortedAllyList.Clear();

      FriendData roseFriendData = new FriendData();
      roseFriendData.LeaderUnit = new UserUnitData();
      roseFriendData.LeaderUnit.Exp = 100000;
      roseFriendData.LeaderUnit.UnitNum = 347;
      roseFriendData.Name = "Ross";
      roseFriendData.Exp = 18000;
      // A negative LastLoginTime marks this built-in entry. The battle renderer and the Btn1
      // handler both treat it like an active friend.
      roseFriendData.LastLoginTime = -1;
      _sortedAllyList.Insert(0, roseFriendData);

      // Row 0 is drawn at once here. The RefreshContent call at the end of AnimateIn redraws all
      // rows after this.
      this.HandleOnUpdateScrollItem_SelectFriendForBattle(0, _quickScrollArea.ScrollListItemInstances[0]);
      _skipBtn.gameObject.SetActive(false);
    } else {
      _skipBtn.gameObject.SetActive(true);
    }
  }

  protected override void OnDestroy() {
    // Unsubscribes only when a service reference exists, so teardown does not touch the singleton
    // when it is not there.
    if (SolvaraMonoSingleton<UserDataService>.Reference) {
      SolvaraMonoSingleton<UserDataService>.Reference.OnFriendDataChanged -= HandleOnFriendDataChanged;
      SolvaraMonoSingleton<UserDataService>.Reference.OnSendFriendOrbComplete -= HandleOnSendFriendOrbComplete;
    }

    base.OnDestroy();
  }

  private void HandleOnFriendDataChanged() {
    // Events that arrive while the panel is hidden are ignored. The next AnimateIn redraws from
    // current data.
    if (!_isShowing) {
      return;
    }
    
    if (Mode == DisplayTypeEnum.FriendsView) {
      // The count is only shown in FriendsView, so only that mode updates it.
      _friendCountTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count.ToString() + "/" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.FriendLimit;
    }

    _quickScrollArea.RefreshContent(true);
  }

  private void HandleBackBtnOnClick() {
    if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
      SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
    } else {
      SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
    }
  }

  public override void AnimateOut(bool setInactiveAfterAnimateOut) {
    // Drops each pooled item's friend reference and the sorted list on close, so a stale entry
    // cannot be acted on through a late click.
    for (int idx = 0; idx < _quickScrollArea.ScrollListItemInstances.Length; ++idx) {
      FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances[idx] as FriendListPanelScrollItem;
      scrollItem.AssociatedFriendData = null;
    }

    _sortedAllyList.Clear();

    base.AnimateOut(setInactiveAfterAnimateOut);
  }

  /// <summary>
  /// Callback from the scroll area for each pooled row item. Modes without a branch, such as
  /// Facebook, leave items unchanged.
  /// </summary>
  private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
    if (Mode == DisplayTypeEnum.FriendsView) {
      this.HandleOnUpdateScrollItem_FriendsView(rowIdx, scrollItemBase);
    } else if (Mode == DisplayTypeEnum.Requests) {
      this.HandleOnUpdateScrollItem_RequestsView(rowIdx, scrollItemBase);
    } else if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
      this.HandleOnUpdateScrollItem_SelectFriendForBattle(rowIdx, scrollItemBase);
    }
  }

  private void HandleOnUpdateScrollItem_FriendsView(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
    // Row 0 is where the content length is reset, so the scroll range follows the current list
    // size on every full refresh.
    if (rowIdx == 0) {
      _quickScrollArea.SetContentLength(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count);
    }

    if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count) {
      FriendData friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[rowIdx];

      FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
      scrollItem.gameObject.SetActive(true);
      scrollItem.AssociatedFriendData = friendData;
      this.UpdateScollItemBasicComponents(scrollItem, friendData);

      // Whole days since last login on the server clock, clamped to 0..7. For example, 200,000 s /
      // 86400 = 2 gives "2 days ago". A gap of 0 or 1 day uses the singular "day".
      int daysFromLastLogin = ((SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - friendData.LastLoginTime) / 86400);
      daysFromLastLogin = Mathf.Clamp(daysFromLastLogin, 0, 7);
      scrollItem.DetailsTextMesh.text = "Last login:\n" + daysFromLastLogin + (daysFromLastLogin > 1 ? " days ago" : " day ago");
      scrollItem.DetailsTextMesh.color = Color.white;

      scrollItem.Btn1.gameObject.SetActive(true);
      scrollItem.Btn1TextMesh.text = "Unfriend";
      scrollItem.Btn1FrameSprite.SetSprite("sliceSpriteButtonBlue");
      scrollItem.DetailsBg.dimensions = new Vector2(340.0f, scrollItem.DetailsBg.dimensions.y);

      scrollItem.Btn2.gameObject.SetActive(true);
      scrollItem.Btn2TextMesh.text = "Send";
      scrollItem.Btn2FrameSprite.SetSprite("sliceSpriteButtonGreen");
      scrollItem.Btn2TextMesh.transform.localPosition = new Vector3(20.0f, 0, -11.0f);
      scrollItem.SendFriendOrbSpriteGO.gameObject.SetActive(true);

      // Integer division by 86400 gives a day index on the server timestamp. A send at 86,399 is
      // day 0 and "now" at 86,400 is day 1, so sending is allowed again once the day index
      // advances, not 24 hours after the last send.
      int lastOrbSendDay = friendData.LastOrbSendTime / 86400;
      int currentDay = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;

      // Full alpha marks Send as available; half alpha marks it as already used today. The click
      // handler repeats the same day check.
      if (lastOrbSendDay < currentDay) {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.Btn2.gameObject, 0.0f, 1.0f, null, 0.0f, true, EaseType.Linear);
      } else {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.Btn2.gameObject, 0.0f, 0.5f, null, 0.0f, true, EaseType.Linear);
      }
    } else {
      scrollItemBase.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Rows list PendingSelfApproval first, then PendingOtherApproval. With 2 and 3 entries, rows 0–1
  /// show Accept/Reject, and rows 2–4 map to indices 0–2 of the second list and show Cancel only.
  /// </summary>
  private void HandleOnUpdateScrollItem_RequestsView(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
    if (rowIdx == 0) {
      _quickScrollArea.SetContentLength(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count +
                                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count);
    }

    if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count +
                 SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count) {
      FriendData friendData = null;

      if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count) {
        friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval[rowIdx];
      } else {
        friendData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval[rowIdx - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count];
      }

      FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
      scrollItem.gameObject.SetActive(true);
      scrollItem.AssociatedFriendData = friendData;
      this.UpdateScollItemBasicComponents(scrollItem, friendData);

      int daysFromLastLogin = ((SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - friendData.LastLoginTime) / 86400);
      daysFromLastLogin = Mathf.Clamp(daysFromLastLogin, 0, 7);
      scrollItem.DetailsTextMesh.text = "Last login:\n" + daysFromLastLogin + (daysFromLastLogin > 1 ? " days ago" : " day ago");
      scrollItem.DetailsTextMesh.color = Color.white;

      if (rowIdx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count) {
        scrollItem.Btn1.gameObject.SetActive(true);
        scrollItem.Btn1TextMesh.text = "Accept";
        scrollItem.Btn1FrameSprite.SetSprite("sliceSpriteButtonGreen");
        scrollItem.DetailsBg.dimensions = new Vector2(340.0f, scrollItem.DetailsBg.dimensions.y);

        scrollItem.Btn2.gameObject.SetActive(true);
        scrollItem.Btn2TextMesh.text = "Reject";
        scrollItem.Btn2FrameSprite.SetSprite("sliceSpriteButtonRed");
        // Reject has no orb icon, so the label is centred instead of using the offset the Send
        // label gets in FriendsView.
        scrollItem.Btn2TextMesh.transform.localPosition = new Vector3(0, 0, -11.0f);
        scrollItem.SendFriendOrbSpriteGO.gameObject.SetActive(false);

        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.Btn2.gameObject, 0.0f, 1.0f, null, 0.0f, true, EaseType.Linear);
      } else {
        scrollItem.Btn1.gameObject.SetActive(true);
        scrollItem.Btn1TextMesh.text = "Cancel";
        scrollItem.Btn1FrameSprite.SetSprite("sliceSpriteButtonRed");

        scrollItem.Btn2.gameObject.SetActive(false);
        scrollItem.DetailsBg.dimensions = new Vector2(340.0f, scrollItem.DetailsBg.dimensions.y);
      }
    } else {
      scrollItemBase.gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// The content length counts all friends and strangers, but rows past _sortedAllyList.Count are
  /// hidden. With the single built-in cutscene entry, only row 0 is shown.
  /// </summary>
  private void HandleOnUpdateScrollItem_SelectFriendForBattle(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
    if (rowIdx == 0) {
      _quickScrollArea.SetContentLength(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count +
                                        SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Count);
    }

    if (rowIdx < _sortedAllyList.Count) {
      FriendData friendData = _sortedAllyList[rowIdx];

      FriendListPanelScrollItem scrollItem = scrollItemBase as FriendListPanelScrollItem;
      scrollItem.gameObject.SetActive(true);
      scrollItem.AssociatedFriendData = friendData;
      this.UpdateScollItemBasicComponents(scrollItem, friendData);

      // Active friends and the built-in entry use the resting cooldown. Anyone else is shown as a
      // stranger with the stranger orb reward.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Contains(friendData) ||
          friendData.LastLoginTime < 0) {
        // Seconds left before this friend can be brought again. LastUsedTime plus the interval,
        // minus the current server time, is above zero while resting.
        int nextFriendToBringAvailableBattleIn = friendData.LastUsedTime +
                                                 GameGlobals.BringFriendToBattleInterval -
                                                 SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
        if (nextFriendToBringAvailableBattleIn > 0) {
          // Splits the remaining seconds into hours and minutes. For example, 5,430 s gives 1 Hr
          // and (5430 − 3600) / 60 = 30 Mins. Leftover seconds are dropped, so under a minute
          // shows "0 Hr 0 Min".
          int nextFriendToBringAvailableBattleInHours = nextFriendToBringAvailableBattleIn / 3600;
          int nextFriendToBringAvailableBattleInMinutes = (nextFriendToBringAvailableBattleIn - nextFriendToBringAvailableBattleInHours * 3600) / 60;
          scrollItem.DetailsTextMesh.text = "Resting:\n" + nextFriendToBringAvailableBattleInHours + " Hr " + nextFriendToBringAvailableBattleInMinutes + (nextFriendToBringAvailableBattleInMinutes > 1 ? " Mins" : " Min") + " Left";
          scrollItem.DetailsTextMesh.color = _grey;

          // Resting rows have no Select button, so they cannot be picked.
          scrollItem.Btn1.gameObject.SetActive(false);
        } else {
          scrollItem.DetailsTextMesh.text = "Friend:\nOrbs +" + GameGlobals.BattleWithFriendOrbGained;
          scrollItem.DetailsTextMesh.color = SolvaraColor.Grass1;

          scrollItem.Btn1.gameObject.SetActive(true);
          scrollItem.Btn1TextMesh.text = "Select";
          scrollItem.Btn1FrameSprite.SetSprite("sliceSpriteButtonGreen");
        }
      } else {
        scrollItem.DetailsTextMesh.text = "Stranger:\nOrbs +" + GameGlobals.BattleWithStrangerOrbGained;
        scrollItem.DetailsTextMesh.color = Color.white;

        scrollItem.Btn1.gameObject.SetActive(true);
        scrollItem.Btn1TextMesh.text = "Select";
        scrollItem.Btn1FrameSprite.SetSprite("sliceSpriteButtonGreen");
      }

      scrollItem.Btn2.gameObject.SetActive(false);
      // Battle rows have only Btn1, so the details background is widened from 340 to 480.
      scrollItem.DetailsBg.dimensions = new Vector2(480.0f, scrollItem.DetailsBg.dimensions.y);
    } else {
      scrollItemBase.gameObject.SetActive(false);
    }
  }

  private void HandleScrollItemMainBtnClick(FriendListPanelScrollItem scrollItem) {
    SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.FriendDataToDisplay = scrollItem.AssociatedFriendData;
    SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AnimateIn();
  }

  /// <summary>
  /// Acts on the item's current AssociatedFriendData according to Mode. FriendsView opens a confirm
  /// dialog, Requests accepts or removes, and battle pick hands the entry to PreBattlePanel.
  /// </summary>
  private void HandleScrollItemBtn1Click(FriendListPanelScrollItem scrollItem) {
    if (Mode == DisplayTypeEnum.FriendsView) {
      _userToUnFriend = scrollItem.AssociatedFriendData;
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social", "This player will be permanently removed from your friends list! Proceed?", "Ok", "Cancel", true, true);
      // The Ok and Cancel handlers are added here and removed by whichever handler runs, so
      // repeated unfriend prompts do not stack subscriptions on the shared dialog.
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleUnfriendDialogOkBtnClick;
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleUnfriendDialogCancelBtnClick;
    } else if (Mode == DisplayTypeEnum.Requests) {
      // An entry in PendingSelfApproval is accepted. Any other request row is one the player sent,
      // and removing the relation cancels it.
      if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Contains(scrollItem.AssociatedFriendData)) {
        SolvaraMonoSingleton<UserDataService>.Instance.AcceptFriendRequest(scrollItem.AssociatedFriendData);
      } else {
        SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation(scrollItem.AssociatedFriendData);
      }

      if (this.FriendDatasToDisplay != null) {
        _quickScrollArea.SetContentLength(this.FriendDatasToDisplay.Count);
      }
    } else if (Mode == DisplayTypeEnum.SelectFriendForBattle) {
      SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = scrollItem.AssociatedFriendData;
      // Defaults to stranger. Within the loop over active friends, the flag is cleared when an
      // active friend has the same MongoId under ordinal comparison, or when the entry's
      // LastLoginTime is negative; both checks only run while the loop has an iteration.
      SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = true;

      for (int idx = 0; idx < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; ++idx) {
        if (scrollItem.AssociatedFriendData.LastLoginTime < 0 ||
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[idx].MongoId.Equals(
          scrollItem.AssociatedFriendData.MongoId,
          System.StringComparison.Ordinal)) {
          SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = false;
          break;
        }
      }
      
      SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
    }
  }

  /// <summary>
  /// Skip sends no companion to PreBattlePanel and marks it as a stranger.
  /// </summary>
  private void HandleSkipSelectAllyOnClick() {
    SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.FriendToBring = null;
    SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.IsFriendToBringStranger = true;
    SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn();
  }

  /// <summary>
  /// In Requests mode Btn2 is Reject. In FriendsView it is Send, which is limited to once per
  /// server day per friend.
  /// </summary>
  private void HandleScrollItemBtn2Click(FriendListPanelScrollItem scrollItem) {
    if (Mode == DisplayTypeEnum.Requests) {
      SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation(scrollItem.AssociatedFriendData);
    } else if (Mode == DisplayTypeEnum.FriendsView) {
      FriendData associatedFriendData = scrollItem.AssociatedFriendData;

      int lastOrbSendDay = associatedFriendData.LastOrbSendTime / 86400;
      int currentDay = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;

      if (lastOrbSendDay < currentDay) {
        SolvaraMonoSingleton<UserDataService>.Instance.SendFriendOrb(associatedFriendData);
        // The button is dimmed at once, before the service reports back.
        // HandleOnSendFriendOrbComplete redraws the rows if the send fails.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.Btn2.gameObject, 0.0f, 0.5f, null, 0.0f, true, EaseType.Linear);

        // A copy of the orb template starts at the button, offset −21 on z, and rises 30 units
        // relative to its position over one second while its text fades.
        Vector3 spriteStartPos = scrollItem.Btn2.transform.position;
        spriteStartPos.z += -21;
        GameObject spriteGO = Instantiate(_sendFriendReceiveOrbsTemplate, spriteStartPos, Quaternion.identity) as GameObject;
        spriteGO.SetActive(true);
        Tween posTween = Go.to(spriteGO.transform, 1.0f,
                               new TweenConfig().localPosition(new Vector3(0, 30, 0), true).setEaseType(EaseType.QuadOut));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(spriteGO, 1.0f, 1.0f, 0.0f, null, 0.0f, true, EaseType.ExpoIn);
        // The copy is destroyed when the position tween finishes, so each click leaves no object
        // behind.
        posTween.setOnCompleteHandler((a) => { Destroy(spriteGO); });
      } else {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friends", "You can only send orbs the same friend once a day.", "Ok", null, true, false);
      }
    }
  }

  /// <summary>
  /// Fills the parts shared by every mode: leader unit icon and level, name, and player level. With
  /// no leader unit, a "blank" sprite from the unit 1 icon collection and an empty unit level are
  /// shown.
  /// </summary>
  private void UpdateScollItemBasicComponents(FriendListPanelScrollItem scrollItem, FriendData friendData) {
    if (friendData.LeaderUnit != null) {
      tk2dSpriteCollectionData spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(friendData.LeaderUnit.UnitNum);
      scrollItem.UnitIcon.SetSprite(spriteCollection, friendData.LeaderUnit.UnitNum.ToString());
      UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(friendData.LeaderUnit.UnitNum);
      // Unit level comes from the unit's experience through its local game data, using that unit's
      // ExpCurve and MaxLvl.
      scrollItem.UnitLvTextMesh.text = "Lv " + friendData.LeaderUnit.CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
    } else {
      tk2dSpriteCollectionData spriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
      scrollItem.UnitIcon.SetSprite(spriteCollection, "blank");
      scrollItem.UnitLvTextMesh.text = string.Empty;
    }

    scrollItem.NameTextMesh.text = friendData.Name;
    scrollItem.LvTextMesh.text = "Lv " + friendData.CalculateCurLvl();
  }

  /// <summary>
  /// Removes both dialog subscriptions before acting, so a later dialog does not call back into
  /// this panel.
  /// </summary>
  private void HandleUnfriendDialogOkBtnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnfriendDialogOkBtnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnfriendDialogCancelBtnClick;
    SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation(_userToUnFriend);
    _userToUnFriend = null;
  }

  private void HandleUnfriendDialogCancelBtnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnfriendDialogOkBtnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnfriendDialogCancelBtnClick;
    _userToUnFriend = null;
  }

  /// <summary>
  /// Checks the first three pooled items only. The first one with an active Btn1 is moved to zPos
  /// and becomes the pointer's parent. The scroll area's background UI item is then disabled
  /// whether or not a row was found.
  /// </summary>
  public void QuestTutorialSetup(float zPos, tk2dSprite pointerSprite) {
    for (int idx = 0; idx < 3; ++idx) {
      FriendListPanelScrollItem scrollItem = _quickScrollArea.ScrollListItemInstances[idx] as FriendListPanelScrollItem;
      if (scrollItem.Btn1.gameObject.activeSelf) {
        scrollItem.transform.position = new Vector3(scrollItem.transform.position.x, scrollItem.transform.position.y, zPos);
        pointerSprite.transform.parent = scrollItem.transform;
        break;
      }
    }

    _quickScrollArea.ScrollableArea.backgroundUIItem.enabled = false;
  }

  /// <summary>
  /// Successful sends need nothing here, since the button was already dimmed. On failure,
  /// FriendsView rows are redrawn so Send's alpha is recomputed from LastOrbSendTime.
  /// </summary>
  private void HandleOnSendFriendOrbComplete(FriendData friend, bool success, UserDataService.SendFriendOrbReturnData returnData) {
    if (success) {
      return;
    }

    if (Mode == DisplayTypeEnum.FriendsView) {
      _quickScrollArea.RefreshContent(true);
    }
  }
  
  /// <summary>
  /// Capacity is set to the combined size before both lists are appended, so the list holds every
  /// friend and stranger for the sort below.
  /// </summary>
  private void SortViewingList() {
    _sortedAllyList.Clear();
    _sortedAllyList.Capacity = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count +
                               SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers.Count;
    _sortedAllyList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active);
    _sortedAllyList.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Strangers);
    _sortedAllyList.Sort(delegate(FriendData x, FriendData y) {
      bool xResting = x.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;
      bool yResting = y.LastUsedTime + GameGlobals.BringFriendToBattleInterval - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp > 0;
      // bool.CompareTo orders false before true, so available entries come before resting ones.
      int compare = xResting.CompareTo(yResting);

      if (compare != 0) {
        return compare;
      }

      // Within the same resting state, higher leader unit Exp comes first because y is compared to
      // x.
      return y.LeaderUnit.Exp.CompareTo(x.LeaderUnit.Exp);
    });
  }
}
