/*
 * Lists the Facebook friends returned by GetInvitableFriends, filters them by name and lets the
 * player tick friends, one at a time or fifty at once, to invite. The first AnimateIn wires the
 * buttons, the search field and the recycled scroll rows once. Each showing clears the search and
 * fetches the friend list, which passes through the search filter into _filteredList and on to the
 * rows. Ticked friends are kept in two parallel lists: the objects supply Facebook ids and the
 * names go to UserDataService. Sending is a chain: the Facebook dialog completes, UserDataService
 * records the invites, and then the selection is cleared and the rows are redrawn.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Prime31;
using TMPro;
using UnityEngine;

public class InviteFriendsPanel : NonStackablePanel<InviteFriendsPanel> {

	[SerializeField]
	private tk2dUIQuickScrollableArea _quickScrollArea;
	[SerializeField]
	private Transform _btmMaskTransform;
	[SerializeField]
	private tk2dSlicedSprite _backgroundFrame;
	[SerializeField]
	private tk2dUIItem _inviteBtn;
	[SerializeField]
	private tk2dUIItem _selectAllBtn;
	[SerializeField]
	private TextMeshProTextInput _searchField;

	/// <summary>
	/// Guards the one-time wiring in AnimateIn, so later showings do not add a second copy of each
	/// event handler.
	/// </summary>
	private bool _isInitalised;

	/// <summary>
	/// Holds the whole reply from GetInvitableFriends; it is null until the reply arrives and again
	/// after AnimateOut, and in that case the filter produces an empty list.
	/// </summary>
	private FacebookNonAppFriendsResult _nonAppFriends;
	/// <summary>
	/// Holds the rows as shown, in display order: friends whose name contains the search text, with
	/// friends not yet invited first.
	/// </summary>
	private List<FacebookNonAppFriend> _filteredList = new List<FacebookNonAppFriend>();
	/// <summary>
	/// Kept in step with _selectedFriends, since every add or remove touches both lists. It is also
	/// the duplicate check, so a second friend with an identical name cannot be selected.
	/// </summary>
	private List<string> _selectedFriendsNames = new List<string>(10);
	private List<FacebookNonAppFriend> _selectedFriends = new List<FacebookNonAppFriend>(10);

	/// <summary>
	/// Cooldown in whole days, compared against the days elapsed since the stored invite timestamp.
	/// </summary>
	private static int INVITE_INTERVAL_DAYS = 30;

	public override void AnimateIn(float offset = 0.0f) {
		base.AnimateIn(offset);

		if (!this._isInitalised) {
			this._isInitalised = true;

			_backBtn.OnClick += HandleBackBtnOnClick;

			// Setup quick scroll area
			_quickScrollArea.Initialise();
			_quickScrollArea.OnUpdateScrollItem += HandleOnUpdateScrollItem;

			// Invite
			_inviteBtn.OnClick += HandleInviteBtnOnClick;

			// Search
			_searchField.OnTextChange += HandleOnSearchTextChange;

			// Select all
			_selectAllBtn.OnClick += HandleSelectAllOnClick;

			// hookup toggle btns
			for (int i = 0; i < this._quickScrollArea.ScrollListItemInstances.Length; i++) {
				InviteFriendsPanelScrollItem scrollItem = this._quickScrollArea.ScrollListItemInstances[i] as InviteFriendsPanelScrollItem;
				// scrollItem is declared inside the loop, so each lambda captures its own row
				// rather than the last one.
				scrollItem.ToggleBtn.OnToggle += (tk2dUIToggleButton obj) => HandleScrollItemToggleClick(scrollItem);
			}

			// Check if long ratio to increase size
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				// Move mask down by 230 pixels
				Vector3 pos = _btmMaskTransform.localPosition;
				// Screens taller than 1.75 times their width get more list space. A 1080x1920
				// screen gives 1.78 and is enlarged; a 1536x2048 screen gives 1.33 and is not. The
				// frame grows by 230, but the visible scroll length grows by only 215.
				pos.y -= 230;
				_btmMaskTransform.localPosition = pos;

				// Resize background by adding 230 to height
				pos = _backgroundFrame.dimensions;
				pos.y += 230;
				_backgroundFrame.dimensions = pos;

				// QuickScroll
				_quickScrollArea.ScrollableArea.VisibleAreaLength += 215;
			}


		}

		// Runs the filter on the current data, so the rows match the empty search before the fetch
		// returns.
		this._searchField.Text = string.Empty;
		HandleOnSearchTextChange(_searchField);

		// load friends
		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0.0f, 10);
		SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetInvitableFriends((arg1, arg2) => {
			// Drops a reply that arrives after the panel has been hidden, so it cannot refill the
			// data that AnimateOut cleared.
			if (!this._isShowing)
				return;
			_nonAppFriends = arg2;
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
			// Re-running the filter applies whatever was typed during loading to the new data.
			HandleOnSearchTextChange(_searchField);
		});
	}


	/// <summary>
	/// Adds the first fifty entries of the current filtered order to the selection, skipping names
	/// already chosen. Because the sort puts uninvited friends first, these are all uninvited when
	/// at least fifty such friends exist. The refresh then redraws the toggles from
	/// _selectedFriends.
	/// </summary>
	private void HandleSelectAllOnClick() {
		for (int i = 0; i < 50 && i < this._filteredList.Count; i++) {
			if (this._selectedFriendsNames.Contains(this._filteredList[i].name))
				continue;

			this._selectedFriends.Add(this._filteredList[i]);
			this._selectedFriendsNames.Add(this._filteredList[i].name);
		}
		this._quickScrollArea.RefreshContent(true);
	}

	/// <summary>
	/// Rebuilds _filteredList from scratch with a case-insensitive substring match of the search
	/// text against each name. An empty search keeps everyone, and 'ann' matches 'Joanna'.
	/// </summary>
	private void HandleOnSearchTextChange(TextMeshProTextInput inputField) {
		this._filteredList.Clear();
		if (_nonAppFriends != null) {
			for (int i = 0; i < _nonAppFriends.data.Count; i++) {
				if (_nonAppFriends.data[i].name.IndexOf(_searchField.Text, StringComparison.OrdinalIgnoreCase) >= 0) {
					this._filteredList.Add(_nonAppFriends.data[i]);
				}
			}
		}
		// false sorts before true, so friends with no stored invite timestamp (keyed by AlphaNum
		// of the name) come first and previously invited ones move to the end.
		this._filteredList.Sort((x, y) => {
			bool buf1 = SolvaraMonoSingleton<PersistentDataController>.Instance.User.FbFriendInviteTimestamp.ContainsKey(AlphaNum(x.name));
			bool buf2 = SolvaraMonoSingleton<PersistentDataController>.Instance.User.FbFriendInviteTimestamp.ContainsKey(AlphaNum(y.name));
			return buf1.CompareTo(buf2);
		});

		// The refresh draws through HandleOnUpdateScrollItem, whose row 0 call resets the list
		// length to the new count.
		this._quickScrollArea.RefreshContent(true);
	}

	private void HandleBackBtnOnClick() {
		SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
	}

	/// <summary>
	/// Detaching each row's friend makes any picture download still in flight ignore its result.
	/// Emptying every list means the next showing starts with no selection.
	/// </summary>
	public override void AnimateOut(bool setInactiveAfterAnimateOut) {
		for (int i = 0; i < this._quickScrollArea.ScrollListItemInstances.Length; i++) {
			InviteFriendsPanelScrollItem scrollItem = this._quickScrollArea.ScrollListItemInstances[i] as InviteFriendsPanelScrollItem;
			scrollItem.AssociatedFriend = null;
		}

		_nonAppFriends = null;
		_filteredList.Clear();
		_selectedFriends.Clear();
		_selectedFriendsNames.Clear();

		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	//-----------------------------------
	// Quick Scroll Area
	//-----------------------------------
	private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		// The list length is reset to one row per filtered friend whenever row 0 is drawn.
		if (rowIdx == 0) {
			this._quickScrollArea.SetContentLength(_filteredList.Count);
		}
			
		// Recycled rows beyond the end of the data are hidden instead.
		if (rowIdx < _filteredList.Count) {
			InviteFriendsPanelScrollItem scrollItem = scrollItemBase as InviteFriendsPanelScrollItem;
			scrollItem.gameObject.SetActive(true);
			scrollItem.AssociatedFriend = _filteredList[rowIdx];
			scrollItem.NameTextMesh.text = _filteredList[rowIdx].name;

			// The picture stays hidden until the download for this row's friend arrives.
			scrollItem.Renderer.enabled = false;
            int time = 0;
            // A missing timestamp leaves time at 0, so the elapsed days are very large and the
            // friend can be invited.
            SolvaraMonoSingleton<PersistentDataController>.Instance.User.FbFriendInviteTimestamp.TryGetValue(AlphaNum(scrollItem.AssociatedFriend.name), out time);

            // Integer division converts seconds to whole days. An invite 10 days and a few hours
            // ago gives 10, which is not above 30, so the toggle is disabled and the row reads
            // 'Invite again in 20 days'.
            int passedTimeInDay = (SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime - time) / 86400;
            if (passedTimeInDay > INVITE_INTERVAL_DAYS) {
                scrollItem.ToggleBtn.enabled = true;
				scrollItem.InfoTextMesh.text = string.Empty;
			} else {
                scrollItem.ToggleBtn.enabled = false;
                scrollItem.InfoTextMesh.text = "Invite again in " + (INVITE_INTERVAL_DAYS - passedTimeInDay) + " days";
			}

			SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetFacebookPictureAtUrl(scrollItem.AssociatedFriend.picture.data.url,
				(arg1, arg2) => {
					// Rows are recycled while downloads run, so the texture is applied only if the
					// row still holds a friend with the same picture URL.
					if (scrollItem.AssociatedFriend != null && scrollItem.AssociatedFriend.picture.data.url.Equals(arg1)) {
						scrollItem.Renderer.enabled = true;
						scrollItem.Renderer.material.mainTexture = arg2;
					}
				});

			// The tick is redrawn from the selection, so it follows the friend rather than the
			// recycled row.
			scrollItem.ToggleBtn.IsOn = this._selectedFriends.Contains(_filteredList[rowIdx]);
		}
		else {
			scrollItemBase.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Builds the key for FbFriendInviteTimestamp. It drops spaces and any character that counts as
	/// a number but not a letter, and keeps letters and punctuation, so 'Ann Lee 2' becomes
	/// 'AnnLee'. A null str throws at str.Length.
	/// </summary>
	public string AlphaNum(string str) {
		StringBuilder sb = new StringBuilder(str.Length);
		for (int i = 0; i < str.Length; i++) {
			if (Char.IsLetter(str[i]) || !Char.IsNumber(str[i])) {
				if (str[i] != ' ') {
					sb.Append(str[i]);
				}
			}
		}
		return sb.ToString();
	}

	/// <summary>
	/// Mirrors the toggle into both selection lists. Ticking a name already present does nothing,
	/// and unticking removes the entry by object and by name.
	/// </summary>
	private void HandleScrollItemToggleClick(InviteFriendsPanelScrollItem scrollItem) {
		if (scrollItem.ToggleBtn.IsOn) {
			if (this._selectedFriendsNames.Contains(scrollItem.AssociatedFriend.name))
				return;
			
			this._selectedFriends.Add(scrollItem.AssociatedFriend);
			this._selectedFriendsNames.Add(scrollItem.AssociatedFriend.name);
		}
		else {
			this._selectedFriends.Remove(scrollItem.AssociatedFriend);
			this._selectedFriendsNames.Remove(scrollItem.AssociatedFriend.name);
		}
	}

	//-----------------------------------
	// Facebook Invite
	//-----------------------------------	

	private void HandleInviteBtnOnClick() {
		// Without a Facebook login, only a prompt is shown and nothing is sent.
		if (SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLoggedIn) {
			if (this._selectedFriends.Count <= 0) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"Please select someone to invite!", "Ok", null, true);
				return;
			}

			// Facebook takes user ids here, while the later UserDataService call takes the names.
			List<string> friendsUserId = new List<string>();
			for (int i = 0; i < this._selectedFriends.Count; i++) {
				friendsUserId.Add(this._selectedFriends[i].id);
			}

			// Removing the handler before adding it keeps one subscription when Invite is pressed
			// again before the dialog completes.
			FacebookManager.dialogCompletedWithUrlEvent -= HandledialogCompletedWithUrlEvent;
			FacebookManager.dialogCompletedWithUrlEvent += HandledialogCompletedWithUrlEvent;
			SolvaraMonoSingleton<SolvaraFacebook>.Instance.SendInvitations(friendsUserId.ToArray());
		}
		else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
				"Log in to Facebook in order to invite friends!", "Ok", null, true);
		}
	}

	/// <summary>
	/// Runs once per send because it unsubscribes itself first. It then passes the selected names
	/// to UserDataService behind a spinner. The selection is still intact here, since only
	/// HandleOnFacebookInviteComplete or AnimateOut clears it.
	/// </summary>
	private void HandledialogCompletedWithUrlEvent(string obj) {
		FacebookManager.dialogCompletedWithUrlEvent -= HandledialogCompletedWithUrlEvent;
		if (Debug.isDebugBuild)
		    Debug.Log(Newtonsoft.Json.JsonConvert.SerializeObject(obj));

		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0.0f);
		// Same remove-then-add pattern, so one completion produces one result dialog.
		SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete -= HandleOnFacebookInviteComplete;
		SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete += HandleOnFacebookInviteComplete;
		SolvaraMonoSingleton<UserDataService>.Instance.FBInviteFriends(this._selectedFriendsNames.ToArray());
	}

	/// <summary>
	/// Ends the chain. It hides the spinner and reports how many names came back (1 reads 'new
	/// friend', 2 or more 'new friends'). It then clears the selection and redraws the rows from
	/// the current data.
	/// </summary>
	private void HandleOnFacebookInviteComplete(bool success, string[] names) {
		SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete -= HandleOnFacebookInviteComplete;
		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);

		if (success) {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
                "You have sucessfully invited " + names.Length + (names.Length > 1 ? " new friends" : " new friend") + "!" , "Ok", null, true);
		}
		else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                "There is an error in your invitation. Please restart the game and try again. Sorry for the inconvenience caused.", "Ok", null, true);
		}

		this._selectedFriends.Clear();
		this._selectedFriendsNames.Clear();
		this._quickScrollArea.RefreshContent(true);
	}

}
