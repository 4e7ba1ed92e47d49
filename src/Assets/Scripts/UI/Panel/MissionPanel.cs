/*
 * Shows daily, lifetime and event missions in one recycled scroll list, with tab buttons to switch
 * between them. It lets the player claim finished missions or watch a Heyzap incentivized ad for
 * ad missions. The first AnimateIn wires every handler, hides the event tab when there are no
 * event missions, starts a repeating star tween, records the view time and sets up ads; later
 * shows only refresh. _curMissionListType picks the user list that HandleScrollAreaRequestUpdate
 * reads, and row 0 of each refresh sorts that list in place before the other rows index into it.
 * Claim results return through HandleOnMissionChangeComplete, which updates the unclaimed badges
 * and routes rewards to the summon or reward collection panel.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Heyzap;

// @UniqueCodePoint@ : 84678783fb214c2b849cae30b604188f -DO NOT MODIFY THIS COMMENT-
public class MissionPanel : NonStackablePanel<MissionPanel>
{
	/// <summary>
	/// Selects which user mission list fills the scroll area; only the three tab handlers change
	/// it.
	/// </summary>
	public enum MissionListDisplay
	{
		Daily     = 0,
		Lifetime  = 1,
		Event     = 2
	};

	#region Inspector Variables

	[SerializeField] private tk2dSpriteCollectionData _unitIconCollection = null;

	[SerializeField] private tk2dSpriteCollectionData _guiCollection = null;

	[SerializeField] private tk2dUIItem _btnDailyMission = null;
	[SerializeField] private tk2dSlicedSprite _btnDailyMissionFrame = null;

	[SerializeField] private tk2dUIItem _btnLifetimeMission = null;
	[SerializeField] private tk2dSlicedSprite _btnLifetimeMissionFrame = null;

	[SerializeField]	private tk2dUIItem _btnEventMission = null;
	[SerializeField]	private tk2dSlicedSprite _btnEventMissionFrame = null;
	[SerializeField]	private tk2dSprite _eventStarSprite = null;

	[SerializeField] private tk2dUIQuickScrollableArea _quickScroll = null;

	/// <summary>
	/// A badge object and count text for each tab, all kept current by UpdateMissionCount.
	/// </summary>
	[SerializeField] private GameObject _dailyMissionUnclaimedGO = null;
	[SerializeField] private TextMeshPro _dailyMissionUnclaimedText = null;
	[SerializeField] private GameObject _lifetimeMissionUnclaimedGO = null;
	[SerializeField] private TextMeshPro _lifetimeMissionUnclaimedText = null;
	[SerializeField] private GameObject _eventMissionUnclaimedGO = null;
	[SerializeField] private TextMeshPro _eventMissionUnclaimedText = null;
	[SerializeField] private tk2dSlicedSprite _backgroundFrame = null;
	[SerializeField] private Transform _btmMaskTransform = null;

	#endregion

	/// <summary>
	/// Guards the one-time wiring in AnimateIn.
	/// </summary>
	private bool _isInitialised;
	/// <summary>
	/// Starts as Daily. Only the first AnimateIn selects Daily, so later shows keep the last chosen
	/// tab.
	/// </summary>
	private MissionListDisplay _curMissionListType = MissionListDisplay.Daily;
	/// <summary>
	/// Held so AnimateOut can complete and destroy the star tween; null when none is running.
	/// </summary>
	private Tween _animateStarTween;


	#region Public Methods and Operators

	public PanelBase BackPanel { get; set; }

	/// <summary>
	/// Exposes the lifetime tab button under the name AchievementBtn.
	/// </summary>
	public tk2dUIItem AchievementBtn
	{ 
		get{ return _btnLifetimeMission;} 
	}

	public MissionListDisplay MissionListType
	{
		get { return _curMissionListType; }
	}

	public tk2dUIQuickScrollableArea QuickScrollableArea
	{
		get { return _quickScroll; }
	}

	public override void AnimateIn(float offset)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_backBtn.OnClick += HandleBackBtnOnClick;

			_quickScroll.Initialise();

			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete += HandleOnMissionChangeComplete;

			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
                MissionPanelScrollItem scrollItem = _quickScroll.ScrollListItemInstances[i] as MissionPanelScrollItem;
				// Declared inside the loop so each lambda captures its own row.
				scrollItem.CollectBtn.OnClick += () => HandleMissionListScrollItemBtnClicked(scrollItem);
			}

			// Uses the same tall-screen test as the mail panel, with the mask lowered and the
			// frame and visible length grown by 255.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				Vector3 position = _btmMaskTransform.localPosition;
				position.y                       = position.y - 255;
				_btmMaskTransform.localPosition  = position;

				Vector3 dimen = _backgroundFrame.dimensions;
				dimen.y                      = dimen.y + 255;
				_backgroundFrame.dimensions  = dimen;

				_quickScroll.ScrollableArea.VisibleAreaLength += 255;
			}

			_btnDailyMission.OnClick    += HandleDailyMissionsBtnOnClick;
			_btnLifetimeMission.OnClick += HandleLifetimeMissionsBtnOnClick;
			_btnEventMission.OnClick    += HandleEventMissionsBtnOnClick; 
			_quickScroll.OnUpdateScrollItem    += HandleScrollAreaRequestUpdate;

			// Checked on the first show only. With no event missions the event tab is hidden.
			// Otherwise the star sprite's scale is punched toward (1,1,1) over one second, and
			// iterations of -1 make GoKit repeat it without end.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count <= 0)
				_btnEventMission.gameObject.SetActive(false);
			else
				_animateStarTween = Go.to(_eventStarSprite, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new UnityEngine.Vector3(1f,1f,1f), false)).setEaseType(EaseType.Punch).setIterations(-1));

			// Badges are counted and the Daily tab is selected before the refresh at the end of
			// AnimateIn.
			UpdateMissionCount();
			HandleDailyMissionsBtnOnClick();

			// Recorded from server time only on the first show, because it sits inside the
			// one-time block.
			SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.MissionPanelLastViewTimestamp = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

			// Ads are fetched up front only for the International and MiddleEast regions, but the
			// display listener below is set for every region.
			if(GameGlobals.Region == ReleaseRegion.International)
				HZIncentivizedAd.Fetch();
			else if(GameGlobals.Region == ReleaseRegion.MiddleEast)
				HZIncentivizedAd.Fetch();

			HZIncentivizedAd.SetDisplayListener(AdListener);
		}

		_quickScroll.RefreshContent(true);
	}

	/// <summary>
	/// Completes and destroys the star tween before the base animation runs. The tween is created
	/// only in the one-time block, so later shows do not restart it.
	/// </summary>
	public override void AnimateOut(bool setInactiveAfterAnimateOut)
	{
		if(_animateStarTween != null)
		{
			_animateStarTween.complete();
			_animateStarTween.destroy();
			_animateStarTween = null;
		}

		base.AnimateOut(setInactiveAfterAnimateOut);
	}

	/// <summary>
	/// The ad mission waiting for an ad result. It is set by the row click handler just before the
	/// ad shows, and AdListener reads it.
	/// </summary>
	private MissionData _adMission;
	/// <summary>
	/// On a completed ad, _adMission is claimed through ClaimDailyMissionRewards whatever tab is
	/// open, and the rows redraw only if the callback reports success. An incomplete ad opens a
	/// dialog, and any other state is ignored.
	/// </summary>
	void AdListener(string adState, string adTag)
	{
		if (adState.Equals("incentivized_result_complete"))
		{
			SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new MissionData[]{_adMission}, (success, rewards) => 
				{
				    if(success)
                        _quickScroll.RefreshContent(true);
                });
		}
	    if (adState.Equals("incentivized_result_incomplete"))
	    {
	        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
	        SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Ad Incomplete",
	           "The ad must complete in order to earn your reward.",
	           "Ok");
	    }
    }

	/// <summary>
	/// Each tab handler sets the list type, jumps the scroll to the top without firing the scroll
	/// event, and refreshes, which re-sorts the new list at row 0. It then colours its own frame
	/// green and the other two orange.
	/// </summary>
	private void HandleDailyMissionsBtnOnClick() 
	{
		_curMissionListType = MissionListDisplay.Daily;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);

		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonGreen");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonOrange");
	}

	private void HandleLifetimeMissionsBtnOnClick()
	{
		_curMissionListType = MissionListDisplay.Lifetime;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);

		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonGreen");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonOrange");
	}

	private void HandleEventMissionsBtnOnClick()
	{
		_curMissionListType = MissionListDisplay.Event;
		_quickScroll.ScrollableArea.SetScrollPercentWithoutEvent(0);
		_quickScroll.RefreshContent(true);
		_btnDailyMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnLifetimeMissionFrame.SetSprite("sliceSpriteButtonOrange");
		_btnEventMissionFrame.SetSprite("sliceSpriteButtonGreen");
	}

	protected override void OnDestroy()
	{
		// Unsubscribes only when the MissionService Reference is non-null.
		if(SolvaraMonoSingleton<MissionService>.Reference != null)
			SolvaraMonoSingleton<MissionService>.Instance.OnMissionListUpdateComplete -= HandleOnMissionChangeComplete;

		base.OnDestroy();
	}

	/// <summary>
	/// Ignored while hidden. The rows redraw before the success check, so a failed claim still
	/// redraws. On success, the badges are recounted and summon rewards are split out of the passed
	/// list in place.
	/// </summary>
	private void HandleOnMissionChangeComplete(bool success, List<RewardData> rewards)
	{
		if (!_isShowing) return;

		_quickScroll.RefreshContent(true);
		if (!success)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network Error",
			   "Issue encountered in claiming mission! Please try again later!",
			   "Ok");
			return;
		}
		
		UpdateMissionCount();

		// if contain summon units -> summon animation panel
		// else reward collection panel
		List<UserUnitData> summonedUnits = new List<UserUnitData>();
		// Walks backwards so RemoveAt(i) cannot skip entries. Each summon reward yields one
		// UserUnitData per unit of Qty, built from Params[0] and Params[1], and is then removed.
		for (int i = rewards.Count - 1; i >= 0; i--)
		{
			if (rewards[i].Type == RewardData.RewardTypeEnum.PremiumSummon ||
			    rewards[i].Type == RewardData.RewardTypeEnum.RarePremiumSummon)
			{
				for (int qtyIdx = 0; qtyIdx < rewards[i].Qty; qtyIdx++)
				{
					UserUnitData uud = new UserUnitData();
					uud.UnitNum  = rewards[i].Params[0];
					uud.AttrType = (AttributeTypeEnum) rewards[i].Params[1];

					summonedUnits.Add(uud);
				}

				rewards.RemoveAt(i);
			}
		}

		if (0 < summonedUnits.Count)
		{
			SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.SummonedUnits = summonedUnits.ToArray();
			SolvaraMonoSingletonPanel<SummonAnimationPanel>.Instance.AnimateIn();
            
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = this;

			// toast summon
			for (int i = 0; i < summonedUnits.Count; i++)
			{
				UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(summonedUnits[i].UnitNum);
				if (unitData.IsToastWhenSummon > 0)
				{
					SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(summonedUnits[i], UserUnitChatBroadcastType.Summon);
				}
			}
		}

		// The remaining non-summon rewards open the reward panel even when the summon panel was
		// also opened.
		if (0 < rewards.Count)
		{
			SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = rewards.ToArray();
			SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn();
		}
	}

	private void HandleBackBtnOnClick()
	{
        SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
    }

	/// <summary>
	/// Called by the scroll area for each row. Row 0 sorts the selected list in place and sets the
	/// content length; other rows index into that sorted list, so row 0 must be processed first in
	/// a refresh.
	/// </summary>
	private void HandleScrollAreaRequestUpdate(int idx, SolvaraMonoBehaviour scrollItemBase)
	{
		// check queue order
		if (idx == 0)
		{
			if (_curMissionListType == MissionListDisplay.Daily)
			{
				List<MissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions;
				// Unclaimed comes before claimed, because false compares below true. Then complete
				// comes before incomplete, then higher SortPriority, then higher Id. For A
				// (unclaimed, complete), B (unclaimed, incomplete) and C (claimed), the order is
				// A, B, C. The three comparers are identical.
				dataList.Sort((x, y) =>
				              {
					              int result = x.Claimed.CompareTo(y.Claimed);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.IsComplete.CompareTo(x.IsComplete);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.SortPriority.CompareTo(x.SortPriority);
					              if (result != 0)
					              {
						              return result;
					              }

					              return y.Id.CompareTo(x.Id);
				              });
				_quickScroll.SetContentLength(dataList.Count);
			}
			else if (_curMissionListType == MissionListDisplay.Lifetime)
			{
				List<MissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions;
				dataList.Sort((x, y) =>
				              {
					              int result = x.Claimed.CompareTo(y.Claimed);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.IsComplete.CompareTo(x.IsComplete);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.SortPriority.CompareTo(x.SortPriority);
					              if (result != 0)
					              {
						              return result;
					              }

					              return y.Id.CompareTo(x.Id);
				              });
				_quickScroll.SetContentLength(dataList.Count);
			}
			else if (_curMissionListType == MissionListDisplay.Event)
			{
				List<EventMissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions;
				dataList.Sort((x, y) =>
				              {
					              int result = x.Claimed.CompareTo(y.Claimed);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.IsComplete.CompareTo(x.IsComplete);
					              if (result != 0)
					              {
						              return result;
					              }

					              result = y.SortPriority.CompareTo(x.SortPriority);
					              if (result != 0)
					              {
						              return result;
					              }

					              return y.Id.CompareTo(x.Id);
				              });
				_quickScroll.SetContentLength(dataList.Count);
			}
		}

		// Event entries are stored in a MissionData variable, so EventMissionData is a
		// MissionData. An index past the list leaves data null, and the row is hidden.
		MissionData data = null;

		if (_curMissionListType == MissionListDisplay.Daily)
		{
			List<MissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions;
			if (idx < dataList.Count)
			{
				data = dataList[idx];
			}
		}
		else if (_curMissionListType == MissionListDisplay.Lifetime)
		{
			List<MissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions;
			if (idx < dataList.Count)
			{
				data = dataList[idx];
			}
		}
		else if (_curMissionListType == MissionListDisplay.Event)
		{
			List<EventMissionData> dataList = SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions;
			if (idx < dataList.Count)
			{
				data = dataList[idx];
			}
		}

		if (data == null)
		{
			scrollItemBase.gameObject.SetActive(false);
			return;
		}

        MissionPanelScrollItem scrollItem = scrollItemBase as MissionPanelScrollItem;
		scrollItem.gameObject.SetActive(true);

		scrollItem.MissionTitle.text        = data.Title;
		scrollItem.MissionDescription.text  = data.Description;
		// The special-event title is shown or hidden on every redraw, so recycled rows do not keep
		// a stale title.
		scrollItem.SpecialEventTitleGO.SetActive(data.IsSpecial);
		if (data.Reward != null)
		{
			// A quantity of 1 leaves the label blank.
			scrollItem.QtyTextMesh.text = data.Reward.Qty > 1 ? data.Reward.Qty.ToString() : string.Empty;

			scrollItem.Icon.gameObject.SetActive(true);
			// Unit and Shard rewards use a per-unit collection with Params[0] as the sprite name;
			// other types use ItemIcon from _guiCollection.
			if (data.Reward.Type == RewardData.RewardTypeEnum.Unit || data.Reward.Type == RewardData.RewardTypeEnum.Shard)
			{
				// item icon
				tk2dSpriteCollectionData iconDataFile = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(data.Reward.Params[0]);
				scrollItem.Icon.SetSprite(iconDataFile, data.Reward.Params[0].ToString());
			}
			else
			{
				// item icon
				scrollItem.Icon.SetSprite(_guiCollection, data.Reward.ItemIcon);
			}

			// icon overlay
			string iconOverlay = data.Reward.IconOverlay;
			// A null overlay hides the overlay sprite on recycled rows.
			if (iconOverlay == null)
			{
				scrollItem.IconOverlay.gameObject.SetActive(false);
			}
			else
			{
				scrollItem.IconOverlay.gameObject.SetActive(true);
				scrollItem.IconOverlay.SetSprite(iconOverlay);
			}
		}
		else
		{
			// no reward
			scrollItem.QtyTextMesh.text = string.Empty;
			scrollItem.Icon.gameObject.SetActive(false);
		}

		// Claimed takes priority over IsComplete. Claimed rows pass 0.67 to the alpha tween and
		// all others pass 1, so a recycled row that was once claimed is reset. Incomplete
		// Subscription and ViewAd missions are relabelled Guide and Play on blue.
		if (data.Claimed)
		{
			scrollItem.CollectBtnTextmesh.text = "Claimed";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonRed");
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0f, 0.67f, null, 0);
		}
		else if (data.IsComplete)
		{
			scrollItem.CollectBtnTextmesh.text = "Claim";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonGreen");
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0f, 1f, null, 0);
		}
		else
		{
			scrollItem.CollectBtnTextmesh.text = "Ongoing";
			scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonOrange");
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(scrollItem.gameObject, 0f, 1f, null, 0);
            
            if(data.Type == MissionType.Subscription)
            {
				scrollItem.CollectBtnTextmesh.text = "Guide";
				scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");
			}
            else if(data.Type == MissionType.ViewAd)
            {
				scrollItem.CollectBtnTextmesh.text = "Play";
				scrollItem.CollectBtnSlicedSprite.SetSprite("sliceSpriteButtonBlue");
			}
		}

		// Read by the row's click handler to decide what the button does.
		scrollItem.AttachedMission = data;
	}

	#region Event Handler for Mission List Scroll Item

	/// <summary>
	/// Rows with no mission, or an already claimed one, do nothing. ViewAd missions take the ad
	/// path before the completion check, so they can start while incomplete. Other missions must be
	/// complete and are claimed through the service call that matches the open tab.
	/// </summary>
	private void HandleMissionListScrollItemBtnClicked(MissionPanelScrollItem scrollItem)
	{
		if(scrollItem.AttachedMission == null) return;

		if(scrollItem.AttachedMission.Claimed) return;

		if(scrollItem.AttachedMission.Type == MissionType.ViewAd)
		{
			_adMission = scrollItem.AttachedMission;

            // If an ad is available, it is shown and Fetch is called again. Otherwise a dialog
            // opens. _adMission stays set in both cases.
            if (HZIncentivizedAd.IsAvailable())
            {
                HZIncentivizedAd.Show();
                HZIncentivizedAd.Fetch();
            }
            else
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("No Ads",
                    "There are no ads available at the moment.\nPlease try again later!",
                    "Ok");
            }
            return;
		}

		// if complete and haven't collect
		if (!scrollItem.AttachedMission.IsComplete) return;

		if (_curMissionListType == MissionListDisplay.Lifetime)
		{
			SolvaraMonoSingleton<MissionService>.Instance.ClaimLifetimeMissionRewards(new MissionData[] {scrollItem.AttachedMission});
		}
		else if (_curMissionListType == MissionListDisplay.Daily)
		{
			SolvaraMonoSingleton<MissionService>.Instance.ClaimDailyMissionRewards(new MissionData[] { scrollItem.AttachedMission }, null);
		}
		else if (_curMissionListType == MissionListDisplay.Event)
		{
			// The cast matches the list, because the event tab's rows come from EventMissions.
			SolvaraMonoSingleton<MissionService>.Instance.ClaimEventMissionRewards(new EventMissionData[] {scrollItem.AttachedMission as EventMissionData});
		}
	}

	#endregion

	#endregion

	#region Additional Feature Methods

	/// <summary>
	/// Counts missions that are complete but not claimed in each list. A badge object is active
	/// only for a count above zero, while its text is always written. A null EventMissions counts
	/// as zero. For example, three daily missions with two complete, one of them claimed, give a
	/// daily badge of 1.
	/// </summary>
	public void UpdateMissionCount()
	{
		int dailyUnclaimedMissions = 0;
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions.Count; i++)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.DailyMissions[i].Claimed)
			{
				dailyUnclaimedMissions++;
			}
		}

		_dailyMissionUnclaimedGO.SetActive(dailyUnclaimedMissions > 0);
		_dailyMissionUnclaimedText.text = dailyUnclaimedMissions.ToString();

		int lifetimeUnclaimedMissions = 0;
		for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions.Count; i++)
		{
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.LifetimeMissions[i].Claimed)
			{
				lifetimeUnclaimedMissions++;
			}
		}

		_lifetimeMissionUnclaimedGO.SetActive(lifetimeUnclaimedMissions > 0);
		_lifetimeMissionUnclaimedText.text = lifetimeUnclaimedMissions.ToString();

		int eventUnclaimedMissions = 0;
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions != null)
		{
			for (int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions.Count; i++)
			{
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].IsComplete && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.EventMissions[i].Claimed)
				{
					eventUnclaimedMissions++;
				}
			}
		}

		_eventMissionUnclaimedGO.SetActive(eventUnclaimedMissions > 0);
		_eventMissionUnclaimedText.text = eventUnclaimedMissions.ToString();
	}
	#endregion
}
