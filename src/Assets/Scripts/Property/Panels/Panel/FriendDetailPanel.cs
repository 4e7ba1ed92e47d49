/*
 * Shows another player's name, level and leader unit, and offers add-friend, send-orb or unfriend
 * buttons depending on friendship. Callers set FriendDataToDisplay and AllowAddFriend before
 * AnimateIn. Each action goes through a user data service and reports through the shared
 * DialogPanel.
 */
using UnityEngine;
using TMPro;

public class FriendDetailPanel : StackablePanel<FriendDetailPanel> {
  [SerializeField]
  private TextMeshPro _nameTextMesh;
  [SerializeField]
  private TextMeshPro _lvTextMesh;
  [SerializeField]
  private UnitStatsPane _leaderUnitStatsPane;
  [SerializeField]
  private tk2dUIItem _addFriendBtn;
  [SerializeField]
  private tk2dUIItem _sendOrbBtn;
  [SerializeField]
  private tk2dUIItem _unfriendBtn;
  private bool _isInitialised;

  public FriendData FriendDataToDisplay {
    get;
    set;
  }

  public bool AllowAddFriend {
    get;
    set;
  }

  public override void AnimateIn(float offset = 0.0f) {
    base.AnimateIn(offset);

    // AnimateIn runs every time the panel opens, so the handlers are wired only once; otherwise
    // each opening would add another copy.
    if (!_isInitialised) {
      _isInitialised = true;
      _backBtn.OnClick += () => AnimateOut(true);
      _addFriendBtn.OnClick += HandleAddFriendBtnOnClick;
      _sendOrbBtn.OnClick += HandleSendOrbBtnOnClick;
      _unfriendBtn.OnClick += HandleUnfriendBtnOnClick;
    }

    _nameTextMesh.text = FriendDataToDisplay.Name;
    _lvTextMesh.text = "Lv " + FriendDataToDisplay.CalculateCurLvl();

    // The stats pane is hidden when the friend has no leader unit, and it is filled from the local
    // unit data for that unit number.
    _leaderUnitStatsPane.gameObject.SetActive(FriendDataToDisplay.LeaderUnit != null);
    if (FriendDataToDisplay.LeaderUnit != null) {
      UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(FriendDataToDisplay.LeaderUnit.UnitNum);
      _leaderUnitStatsPane.UpdateUIWithAddition(unitData, FriendDataToDisplay.LeaderUnit);
    }

    // Friendship is an ordinal MongoId match against the user's active friends. Add is offered
    // only to non-friends when allowed; send and unfriend only to friends.
    bool isFriend = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Exists(
      friend => friend.MongoId.Equals(FriendDataToDisplay.MongoId, System.StringComparison.Ordinal));
    _addFriendBtn.gameObject.SetActive(AllowAddFriend && !isFriend);
    _sendOrbBtn.gameObject.SetActive(isFriend);
    _unfriendBtn.gameObject.SetActive(isFriend);
  }

  public override void AnimateOut(bool setInactive = false) {
    // Cleared on every close, so add-friend stays hidden unless the caller sets it again before
    // the next opening.
    AllowAddFriend = false;
    base.AnimateOut(setInactive);
  }

  private void HandleAddFriendBtnOnClick() {
    SolvaraMonoSingleton<UserDataService>.Instance.CreateFriendRequest(FriendDataToDisplay, (success, msg) => {
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
      if (success) {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", "Friend request sent!", "Ok", null, true, false);
      } else {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg, "Ok", null, true, false);
      }
    });
    // The panel closes at once, and the result dialog appears later, when the request's callback
    // runs.
    AnimateOut(true);
  }

  private void HandleSendOrbBtnOnClick() {
    // Whole days since the Unix epoch (UTC). Example: last send 172800 is day 2; server time
    // 259199 is also day 2, so the send is refused; 259200 is day 3, so it is allowed.
    // ServerTimestamp is 0 until the server clock loads, which gives day 0.
    int lastOrbSendDay = FriendDataToDisplay.LastOrbSendTime / 86400;
    int currentDay = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp / 86400;

    if (lastOrbSendDay < currentDay) {
      SolvaraMonoSingleton<UserDataService>.Instance.SendFriendOrb(FriendDataToDisplay);
      AnimateOut(true);
    } else {
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
      SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Friends", "You can only send orbs the same friend once a day.", "Ok", null, true, false);
    }
  }

  private void HandleUnfriendBtnOnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social", "This player will be permanently removed from your friends list! Proceed?", "Ok", "Cancel", true, true);
    // These handlers are attached to the shared dialog only while this confirmation is open;
    // either button removes both of them.
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleUnfriendDialogOkBtnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleUnfriendDialogCancelBtnClick;
  }

  private void HandleUnfriendDialogOkBtnClick() {
    // Both handlers are removed first, so later uses of the shared dialog do not trigger an
    // unfriend.
    HandleUnfriendDialogCancelBtnClick();
    SolvaraMonoSingleton<UserDataService>.Instance.RemoveFriendRelation(FriendDataToDisplay);
    AnimateOut(true);
  }

  private void HandleUnfriendDialogCancelBtnClick() {
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnfriendDialogOkBtnClick;
    SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnfriendDialogCancelBtnClick;
  }
}
