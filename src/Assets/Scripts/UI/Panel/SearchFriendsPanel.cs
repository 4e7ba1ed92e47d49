/*
 * Lets the player send friend requests in two ways: by typing a name and pressing Search, or by
 * tapping a Facebook friend linked to a game account. On each showing, if the user has a Facebook
 * id, a chain of callbacks runs in order. It logs in to Facebook, fetches app friends, turns their
 * ids into FriendData through UserDataService, and fills a grid of three per scroll row. Both
 * routes first check the local lists of active friends, sent requests and received requests, and
 * stop with a dialog on any match. AnimateOut detaches the rows and clears the data, so late
 * callbacks find nothing to act on.
 */
using System.Collections.Generic;
using Prime31;
using TMPro;
using UnityEngine;

public class SearchFriendsPanel : NonStackablePanel<SearchFriendsPanel> {

	[SerializeField]
	private TextMeshProTextInput _searchField;
	[SerializeField]
	private tk2dUIItem _searchBtn;
	[SerializeField]
	private tk2dUIQuickScrollableArea _fbFriendsQuickScrollArea;
	[SerializeField]
	private Transform _btmMaskTransform;
	[SerializeField]
	private tk2dSlicedSprite _fbBackgroundFrame;

	/// <summary>
	/// Guards the one-time wiring, so later showings do not add the handlers again.
	/// </summary>
	private bool _isInitalised;

	// list of raw friend id and facebook name
	private List<FacebookFriend> _facebookFriends = new List<FacebookFriend>(30);
	// friend's data from our end
	private List<FriendData> _facebookFriendsData= new List<FriendData>(30);

	public override void AnimateIn(float offset = 0.0f) {
		base.AnimateIn(offset);

		if (!_isInitalised) {
			_isInitalised = true;

			_backBtn.OnClick += HandleBackBtnOnClick;

			// Setup quick scroll area
			_fbFriendsQuickScrollArea.Initialise();
			_fbFriendsQuickScrollArea.OnUpdateScrollItem += HandleOnUpdateScrollItem;

			// Search
			_searchBtn.OnClick += HandleAddBtnOnClick;

			// hookup add friend btnss
			for (int i = 0; i < this._fbFriendsQuickScrollArea.ScrollListItemInstances.Length; i++) {
				AddFriendsPanelFbScrollItem scrollItem = this._fbFriendsQuickScrollArea.ScrollListItemInstances[i] as AddFriendsPanelFbScrollItem;
				for (int j = 0; j < scrollItem.Sets.Length; j++) {
					// A for loop shares one j across iterations, so copying it into buf gives each
					// button's lambda its own set index.
					int buf = j;
					scrollItem.Sets[buf].AddFriendBtn.OnClick += () => HandleScrollItemAddFriendClick(scrollItem.Sets[buf]);
				}
			}

			// Check if long ratio to increase size
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				// Move mask down by 230 pixels
				Vector3 pos = _btmMaskTransform.localPosition;
				// Screens whose height is over 1.75 times their width get a longer list. For
				// example, 1080x2160 gives 2.0, which moves the mask down 230, grows the frame by
				// 230 and grows the visible scroll length by 215.
				pos.y -= 230;
				_btmMaskTransform.localPosition = pos;

				// Resize background by adding 230 to height
				pos = _fbBackgroundFrame.dimensions;
				pos.y += 230;
				_fbBackgroundFrame.dimensions = pos;

				// QuickScroll
				_fbFriendsQuickScrollArea.ScrollableArea.VisibleAreaLength += 215;
			}
		}

		// Redraws the grid with whatever data remains, which after AnimateOut is nothing.
		this._searchField.Text = string.Empty;
		this._fbFriendsQuickScrollArea.RefreshContent(true);

		// load friends
		if (!string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId)
		    && SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId.Length > 1) {
			// Only users whose FacebookId has at least two characters get the Facebook grid;
			// others see it hidden. The spinner is hidden on login failure and after the last step
			// of the chain.
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0.0f, 10);
			SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin((success) => {
				if (!success) {
					// A failed login hides the grid rather than showing it empty.
					this._fbFriendsQuickScrollArea.gameObject.SetActive(false);
					SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
					return;
				}
				SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetAppFriends((arg1, arg2) => {
					// Replies that arrive after the panel closed are dropped before they touch the
					// lists.
					if (!_isShowing) return;
					_facebookFriends.Clear();
					_facebookFriends.AddRange(arg2.data);

					// Only the Facebook ids are needed to ask UserDataService which of these
					// friends have game accounts. The FriendData it returns drives the grid.
					string[] arr = new string[_facebookFriends.Count];
					for (int i = 0; i < _facebookFriends.Count; i++) {
						arr[i] = _facebookFriends[i].id;
					}

					SolvaraMonoSingleton<UserDataService>.Instance.GetFriendsLinkedToFacebook(arr, (friendDatas) => {
						this._facebookFriendsData.Clear();
						this._facebookFriendsData.AddRange(friendDatas);

						this._fbFriendsQuickScrollArea.gameObject.SetActive(true);
						this._fbFriendsQuickScrollArea.RefreshContent(true);
						SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
					});
				});
			});
		}
		else {
			this._fbFriendsQuickScrollArea.gameObject.SetActive(false);
		}
	}

	private void HandleBackBtnOnClick() {
		SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut) {
		// Clearing each set's friend data makes pending picture callbacks fail their check and
		// leave the set unchanged.
		for (int i = 0; i < this._fbFriendsQuickScrollArea.ScrollListItemInstances.Length; i++) {
			AddFriendsPanelFbScrollItem scrollItem = this._fbFriendsQuickScrollArea.ScrollListItemInstances[i] as AddFriendsPanelFbScrollItem;
			for (int j = 0; j < scrollItem.Sets.Length; j++) {
				scrollItem.Sets[j].AssociatedFriendData = null;
			}
		}

		// _facebookFriends is not cleared here; the next fetch empties and refills it.
		this._facebookFriendsData.Clear();

		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	//-----------------------------------
	// Quick Scroll Area
	//-----------------------------------
	private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItemBase) {
		// first quickscroll!
		if (rowIdx == 0) {
			// 3 sets per row
			this._fbFriendsQuickScrollArea.SetContentLength(_facebookFriendsData.Count / 3 + (_facebookFriendsData.Count % 3 > 0 ? 1 : 0));
		}

		// Row r, set i shows friend 3r+i. The row count set at row 0 rounds up, so 7 friends give
		// 2 + 1 = 3 rows, and row 2 shows friend 6 in set 0 and hides sets 1 and 2. This indexing
		// assumes three sets per item.
		AddFriendsPanelFbScrollItem scrollItem = scrollItemBase as AddFriendsPanelFbScrollItem;
		for (int i = 0; i < scrollItem.Sets.Length; i++) {
			int friendIdx = rowIdx * 3 + i;
			if (friendIdx < _facebookFriendsData.Count) {
				scrollItem.Sets[i].gameObject.SetActive(true);
				scrollItem.Sets[i].AssociatedFriendData = _facebookFriendsData[friendIdx];
				scrollItem.Sets[i].NameTextMesh.text = _facebookFriendsData[friendIdx].Name;
				// The picture stays hidden until the download for this set's friend arrives.
				scrollItem.Sets[i].Renderer.enabled = false;
				// buf pins the set index for the callback, which runs later.
				int buf = i;
				SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetFacebookPicture(
					scrollItem.Sets[buf].AssociatedFriendData.FacebookId,
					(arg1, arg2) => {
						// Sets are recycled during scrolling, so the texture is applied only if
						// the set still shows the friend with that Facebook id.
						if (scrollItem.Sets[buf].AssociatedFriendData != null && scrollItem.Sets[buf].AssociatedFriendData.FacebookId.Equals(arg1)) {
							scrollItem.Sets[buf].Renderer.enabled = true;
							scrollItem.Sets[buf].Renderer.material.mainTexture = arg2;
						}
					});
			}
			else {
				scrollItem.Sets[i].gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Checks the tapped friend's MongoId, ignoring case, against active friends, sent requests and
	/// received requests, in that order. It stops at the first match with that list's dialog, so
	/// only a friend found in none of them gets CreateFriendRequest.
	/// </summary>
	private void HandleScrollItemAddFriendClick(AddFriendsPanelFbScrollItemSet scrollItemSet) {
		// check if id is existing
		string id = scrollItemSet.AssociatedFriendData.MongoId;
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[i].MongoId.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"User is already in your friend list.", "Ok", null, true);
				return;
			}
		}
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval[i].MongoId.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"Already sent request.", "Ok", null, true);
				return;
			}
		}
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval[i].MongoId.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"Player has already requested to be your friend. Please check your friend requests!", "Ok", null, true);
				return;
			}
		}

		// send request
		SolvaraMonoSingleton<UserDataService>.Instance.CreateFriendRequest(scrollItemSet.AssociatedFriendData,
			(arg1, arg2) => {
				// The callback's bool reports success, and on failure its string is shown as the
				// error text.
				if (!arg1) {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", arg2, "Ok", null, true);
				}
				else {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
						"Friend request sent!", "Ok", null, true);
				}
			});
	}

	/// <summary>
	/// Runs the same three checks as the Facebook route, but by player name instead of MongoId. The
	/// self check compares exactly, while the list checks ignore case.
	/// </summary>
	private void HandleAddBtnOnClick() {
		string id = _searchField.Text;

		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name.Equals(id)) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
				"Cannot add yourself.", "Ok", null, true);
			return;
		}

		// check if id is existing
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.Active[i].Name.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"User is already in your friend list.", "Ok", null, true);
				return;
			}
		}
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingOtherApproval[i].Name.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"Already sent request.", "Ok", null, true);
				return;
			}
		}
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count; i++) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval[i].Name.Equals(id, System.StringComparison.OrdinalIgnoreCase)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					"Player has already requested to be your friend. Please check your friend requests!", "Ok", null, true);
				return;
			}
		}

		// send request
		SolvaraMonoSingleton<UserDataService>.Instance.FriendSearchAndAdd(_searchField.Text, () => {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
				"A friend request has been sent to " + _searchField.Text + "!", "Ok", null, true);
		});
	}

}
