/*
 * Drives the social menu panel: the first AnimateIn wires every button and subscribes to
 * friend-data changes, and each later AnimateIn refreshes the promo code block and the
 * pending-request badge. OnDestroy removes the friend-data subscription that setup added. The
 * Twitter invite is throttled, tries the native app link first, and falls back to the web intent
 * when the app does not pause within a second. The Facebook invite logs in, links the account when
 * no usable id is stored, and then opens the invite panel. The remaining handlers each unsubscribe
 * their event pair when they fire, and they pass dialog recipients on to the invite service.
 */
using System;
using System.Collections;
using Prime31;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;

public class SocialPanel : NonStackablePanel<SocialPanel>
{
	/// <summary>
	/// Set on the first AnimateIn so handlers and the event subscription are added once; without it
	/// each showing would stack another handler and one press would open a panel several times.
	/// </summary>
	private bool _isInitialised;
    
	[SerializeField]
	private tk2dUIItem _friendListBtn;
    
	[SerializeField]
	private tk2dUIItem _addFriendBtn;
    
	[SerializeField]
	private tk2dUIItem _friendRequestBtn;

	[SerializeField]
	private tk2dUIItem _promoCodeBtn;
    
	[SerializeField]
	private tk2dUIItem _facebookInviteBtn;
    
    [SerializeField]
    private tk2dUIItem _twitterInviteBtn;
    
    public override void AnimateIn(float offset = 0f)
	{
		base.AnimateIn(offset);
		if (!_isInitialised)
		{
			_isInitialised = true;
            
            // Runs only during first-time setup, so each sprite gets the suffix once: a sprite
            // named "friends" becomes "friends_" followed by the language enum's name.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
            {
	            for (int i = 0; i < _panelBtnTexts.Length; i++)
	            {
		            _panelBtnTexts[i].SetSprite(_panelBtnTexts[i].CurrentSprite.name + "_" +
		                                        SolvaraMonoSingleton<PersistentDataController>.Instance.User
			                                        .PreferredLanguage);
	            }
            }

		BackBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		// Mode is assigned before AnimateIn, so the same FriendListPanel serves both the friends
		// view here and the requests view below.
		_friendListBtn.OnClick += () =>
		{
			SolvaraMonoSingletonPanel<FriendListPanel>.Instance.Mode = FriendListPanel.DisplayTypeEnum.FriendsView;
			SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
		};

		_addFriendBtn.OnClick += () =>
		{
			SolvaraMonoSingletonPanel<SearchFriendsPanel>.Instance.AnimateIn();
		};
            
		_friendRequestBtn.OnClick += () =>
		{
			SolvaraMonoSingletonPanel<FriendListPanel>.Instance.Mode = FriendListPanel.DisplayTypeEnum.Requests;
			SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
		};

		// Opens the promo panel in referral-id mode.
		_promoCodeBtn.OnClick += () =>
		{
			SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.SetDisplayType(PromoCodePanel.Mode.ReferralId);
		};

		_facebookInviteBtn.OnClick += HandleFBInviteBtnOnClick;
        
		_twitterInviteBtn.OnClick += HandleTwitterBtnOnClick;
        
        // Taller screens get a longer scroll view. For example, 1080x2340 gives a ratio of about
        // 2.17, which adds 215, while 1536x2048 gives 1.33 and leaves it unchanged. Because this
        // is inside one-time setup, the 215 is never added twice.
        if (tk2dCamera.Instance.ScreenExtents.height/tk2dCamera.Instance.ScreenExtents.width > 1.75f)
        {
            _scrollArea.VisibleAreaLength += 215;
        }
        
        if ( GameGlobals.Region == ReleaseRegion.China )
        {
            _facebookInviteBtn.gameObject.SetActive(false);
            _twitterInviteBtn.gameObject.SetActive(false);
        }
        // Paired with the removal in OnDestroy; the badge then updates while the panel is open.
        SolvaraMonoSingleton<UserDataService>.Instance.OnFriendDataChanged += HandleOnFriendListRefresh;
		}
		// Re-evaluated on every showing, outside the one-time block, so a change to
		// DisplayPromoCodeNode shows up on the next visit. With 10 referrals allowed and 3 used,
		// the text reads "(Can refer 7 more friends)".
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DisplayPromoCodeNode)
        {
            _promoCodeNode.SetActive(true);
			_promoCodeTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GeneratePromoCode();
			var remaining = GameGlobals.TotalReferralsAllowed -
			                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralCount;
			_referralCountLeftTextMesh.text = "(Can refer " + remaining + " more friends)";
        }
        else
        {
            _promoCodeNode.SetActive(false);
        }
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Social);
        // The badge is visible only when at least one request awaits approval, but its count text
        // is written either way.
        _friendRequestOutstandingGO.SetActive(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count > 0);
        _friendRequestOutstandingTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count.ToString();
	}

	protected override void OnDestroy()
	{
		// The handler is removed only when the service's Reference is truthy, rather than going
		// through Instance during teardown.
		if (SolvaraMonoSingleton<UserDataService>.Reference)
		{
			SolvaraMonoSingleton<UserDataService>.Instance.OnFriendDataChanged -= HandleOnFriendListRefresh;
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Does nothing while the panel is hidden; AnimateIn recomputes the same badge on the next
	/// showing, so no update is lost.
	/// </summary>
	void HandleOnFriendListRefresh()
	{
		if (!_isShowing)
			return;
        
		_friendRequestOutstandingGO.SetActive(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval
		                                      .Count > 0);
		_friendRequestOutstandingTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval
		                                         .Count.ToString();
        
	}
	

	[SerializeField]
	private UnityEngine.GameObject _friendRequestOutstandingGO;

	[SerializeField]
	private TextMeshPro _friendRequestOutstandingTextmesh;
    
    [SerializeField]
    private UnityEngine.GameObject _promoCodeNode;
    
    [SerializeField]
    private TextMeshPro _promoCodeTextMesh;
    
    [SerializeField]
    private TextMeshPro _referralCountLeftTextMesh;
    
    [SerializeField]
    private tk2dUIScrollableArea _scrollArea;
    
	[SerializeField]
	private tk2dSprite[] _panelBtnTexts;

    /// <summary>
    /// Starts at -100 so the first press always passes the two-second check, since Time.time is
    /// never negative.
    /// </summary>
    private float _lastPressedTime = -100f;

	private void OnApplicationPause()
	{
		if (_isShowing)
		{
			_leftApp = true;
		}
	}

	/// <summary>
	/// Presses closer than two seconds apart are ignored. A press at 5.0 followed by one at 6.5
	/// (1.5 apart) is dropped, while one at 7.1 is accepted.
	/// </summary>
	private void HandleTwitterBtnOnClick()
    {
		if (Time.time - _lastPressedTime < 2f)
			return;
		_lastPressedTime = Time.time;
		StartCoroutine(HandleTwitterBtnOnClickCoroutine());
    }

    /// <summary>
    /// Written by OnApplicationPause while the panel shows, and read by the Twitter coroutine to
    /// tell whether the app link took the user away.
    /// </summary>
    private bool _leftApp;
    
	/// <summary>
	/// Clears the flag, then opens the app link with the hashtag inside the escaped message. After
	/// one second, a pause means the app opened and the coroutine stops. Otherwise it opens the web
	/// intent with the message, the store URL and a separate hashtags parameter. Each part goes
	/// through Uri.EscapeDataString so spaces and brackets survive in the query string.
	/// </summary>
	private IEnumerator HandleTwitterBtnOnClickCoroutine()
	{
		_leftApp = false;
		var msg = "[Battle Spheres] Recommended game! Enter my ID ("
				  + SolvaraMonoSingleton<PersistentDataController>.Instance.User.GeneratePromoCode()
				  + ") in SOCIAL > REFERRAL ID and receive a gift!";
		Application.OpenURL("twitter://post?message=" + Uri.EscapeDataString(msg + " #battle_spheres"));
		
		yield return new WaitForSeconds(1f);
		if (_leftApp)
		{
			_leftApp = false;
			yield break;
		}
		
		string appStoreLink = GameGlobals.APP_STORE_URL;
            
		Application.OpenURL("https://twitter.com/intent/tweet?text=" + Uri.EscapeDataString(msg)
		                  + "&url=" + Uri.EscapeDataString(appStoreLink)
		                  + "&hashtags=monstergp");
	}    

    /// <summary>
    /// Shape of the JSON that the dialog completion handler receives; `to` holds the recipient ids
    /// that are forwarded to FBInviteFriends.
    /// </summary>
    public class FbAppRequest
    {
        public string request;
        public string[] to;
    }

    /// <summary>
    /// A failed login shows an error dialog. A stored FacebookId that is null or shorter than 10
    /// characters counts as not linked: a spinner is shown, the profile is fetched, and the account
    /// is linked before InviteFriendsPanel opens. Every failure hides the spinner and shows a
    /// dialog, with the link failure reason shown as given.
    /// </summary>
    private void HandleFBInviteBtnOnClick()
    {
        SolvaraMonoSingleton<SolvaraFacebook>
            .Instance.InitAndLogin(success =>
            {
                if (!success)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                    "Failed to connect to Facebook!", "Ok", null, true, false);
                    return;
                }
                
                if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId == null ||
                    SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId.Length < 10)
                {
                    SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f, 10f);
                    SolvaraMonoSingleton<SolvaraFacebook>
                        .Instance.GetMe((error, result) =>
                        {
                            if (error != null)
                            {
                                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
                                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                                "Failed to connect to Facebook!", "Ok", null, true, false);
                                return;
                            }
                            
                            SolvaraMonoSingleton<UserDataService>.Instance
                                .LinkFacebookAccount(result.id, result.name, (linkSuccess, failureReason) =>
                                {
                                    if (!linkSuccess)
                                    {
                                        SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
                                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                                        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Not Linked",
                                        failureReason,
                                        "Ok", null, true, false);
                                        return;
                                    }
                                    
                                    SolvaraMonoSingletonPanel<InviteFriendsPanel>.Instance.AnimateIn();
                                });
                            
                        }, false);
                }
                else
                {
                    SolvaraMonoSingletonPanel<InviteFriendsPanel>.Instance.AnimateIn();
                }
            });
    }

    /// <summary>
    /// Removes both login subscriptions, so whichever event fires first leaves neither handler
    /// attached.
    /// </summary>
    private void HandleLoginFailedEvent(P31Error obj)
    {
        FacebookManager.sessionOpenedEvent -= HandleFBsessionOpenedEvent;
        FacebookManager.loginFailedEvent -= HandleLoginFailedEvent;
    }

    /// <summary>
    /// Links only when no FacebookId is stored, and passes no callback, so the link result is not
    /// reported to the user here.
    /// </summary>
    private void HandleFBsessionOpenedEvent()
    {
        FacebookManager.sessionOpenedEvent -= HandleFBsessionOpenedEvent;
        FacebookManager.loginFailedEvent -= HandleLoginFailedEvent;
        
        if (string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.FacebookId))
        {
            SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe((error, result) =>
            {
                SolvaraMonoSingleton<UserDataService>.Instance.LinkFacebookAccount(result.id, result.name, null);
            }, false);
        }
    }

    /// <summary>
    /// Same pairing as the login handlers: a dialog failure removes both dialog subscriptions.
    /// </summary>
    private void HandleDialogFailedEvent(P31Error obj)
    {
        FacebookManager.dialogCompletedWithUrlEvent -= HandleDialogCompletedWithUrlEvent;
        FacebookManager.dialogFailedEvent -= HandleDialogFailedEvent;
    }

    private void HandleDialogCompletedWithUrlEvent(string obj)
    {
        FacebookManager.dialogCompletedWithUrlEvent -= HandleDialogCompletedWithUrlEvent;
        FacebookManager.dialogFailedEvent -= HandleDialogFailedEvent;
        
        // An empty or missing `to` list means nothing was sent, so no invite call is made.
        // Removing the handler before adding it keeps at most one subscription even after repeated
        // dialogs.
        FbAppRequest inviteResult = JsonConvert.DeserializeObject<FbAppRequest>(obj);
        if ((inviteResult.to != null) && (inviteResult.to.Length > 0))
        {
            SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete -= HandleOnFacebookInviteComplete;
            SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete += HandleOnFacebookInviteComplete;
            SolvaraMonoSingleton<UserDataService>.Instance.FBInviteFriends(inviteResult.to);
        }
        
    }

    /// <summary>
    /// Removes itself first, making each subscription one-shot. The wording follows the count: one
    /// name gives "1 new friend", three give "3 new friends".
    /// </summary>
    private void HandleOnFacebookInviteComplete(bool success, string[] names)
    {
	    SolvaraMonoSingleton<UserDataService>.Instance.OnFacebookInviteComplete -= HandleOnFacebookInviteComplete;
		if (success)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
                "You have sucessfully invited " + names.Length + (names.Length > 1 ? " new friends" : " new friend") + "!",
                "Ok", null, true, false);
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
                "There is an error in your invitation. Please restart the game and try again.",
                "Ok", null, true, false);
        }
    }
}
