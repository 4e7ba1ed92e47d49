/*
 * Shows the player's mailbox as a recycled scrolling list fed by the MailService singleton's
 * MailList, and lets the player accept one mail or, with one button, every mail whose reward is
 * not a unit, summon or stamina. The first AnimateIn wires the buttons, the scroll area and the
 * service events once. Every AnimateIn then refreshes the rows and, for a user with a positive
 * GoPlayId, requests fresh mail. Rows read MailList by index, so the list is sorted before each
 * refresh. Accept results return through HandleOnMailAcceptComplete, which sends summon rewards to
 * the summon animation and everything else to the reward collection panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// @UniqueCodePoint@ : 6f7316892a4345fdbf0cb430364315f5 -DO NOT MODIFY THIS COMMENT-
public class MailPanel : NonStackablePanel<MailPanel>
{
	#region Inspector Variables

	[SerializeField] private tk2dSpriteCollectionData _unitIconCollection = null;

	[SerializeField] private tk2dSpriteCollectionData _guiCollection = null;

	[SerializeField] private tk2dUIItem _btnAcceptAll = null;

	[SerializeField] private tk2dUIQuickScrollableArea _quickScroll = null;

	/// <summary>
	/// Toggled only when row 0 is refreshed: shown when MailList is empty, hidden otherwise.
	/// </summary>
	[SerializeField] private GameObject _noMailNotificationGO = null;

	[SerializeField] private tk2dSlicedSprite _backgroundFrame = null;

	[SerializeField] private Transform _btmMaskTransform = null;

	#endregion

	/// <summary>
	/// Guards the one-time wiring in AnimateIn, so handlers are added once per panel instance
	/// rather than on every show.
	/// </summary>
	private bool _isInitialised;


	#region Public Methods and Operators

	public PanelBase BackPanel { get; set; }

	public override void AnimateIn(float offset)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;

			_backBtn.OnClick += HandleBackBtnOnClick;

			// Runs before the loop below reads ScrollListItemInstances and before the scroll's
			// update event is hooked.
			_quickScroll.Initialise();

			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete += HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete    += HandleOnMailAcceptComplete;

			// Sorts in place with the highest SortPriority first and ties broken by the larger
			// MongoId first; priorities 2, 5, 5 with ids a < b come out as (5,b), (5,a), (2).
			// HandleOnMailboxChangeComplete uses the same comparer, so the two must change
			// together.
			SolvaraMonoSingleton<MailService>.Instance.MailList
				.Sort((x, y) =>
				      {
					      int result = y.SortPriority.CompareTo(x.SortPriority);
					      if (result != 0)
					      {
						      return result;
					      }

					      return y.MongoId.CompareTo(x.MongoId);
				      });

			for (int i = 0; i < _quickScroll.ScrollListItemInstances.Length; i++)
			{
                // Declared inside the loop so each lambda captures its own row; the button then
                // accepts whatever mail that row currently has attached.
                MailListScrollItem scrollItem = _quickScroll.ScrollListItemInstances[i] as MailListScrollItem;
				scrollItem.ReceiveMailBtn.OnClick += () => HandleMailListScrollItemReceiveMailBtnClicked(scrollItem);
			}

			// A height/width ratio above 1.75 counts as tall: 1080 by 2160 gives 2.0 and passes,
			// while 1080 by 1620 gives 1.5 and does not. The mask moves down by 215 as the frame
			// and the visible scroll length each grow by 215, which keeps the three aligned.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
			{
				Vector3 position = _btmMaskTransform.localPosition;
				position.y                       = position.y - 215;
				_btmMaskTransform.localPosition  = position;

				Vector3 dimen = _backgroundFrame.dimensions;
				dimen.y                      = dimen.y + 215;
				_backgroundFrame.dimensions  = dimen;

				_quickScroll.ScrollableArea.VisibleAreaLength += 215;
			}

			_btnAcceptAll.OnClick         += HandleAcceptAllMailBtnOnClick;
			_quickScroll.OnUpdateScrollItem   += HandleScrollAreaRequestUpdate;
		}

		// Runs on every show, not only the first, so the rows match MailList as it stands now.
		_quickScroll.RefreshContent(true);

		// Mail is requested only for a positive GoPlayId; otherwise the panel shows whatever
		// MailList already holds.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.GoPlayId > 0)
		{
			SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
		}
	}

	/// <summary>
	/// On failure, rewards are not touched: the rows are redrawn and an error dialog opens. On
	/// success, the list passed in is edited in place.
	/// </summary>
	private void HandleOnMailAcceptComplete(bool success, List<RewardData> rewards)
	{
		if (success == false)
		{
			_quickScroll.RefreshContent(true);

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Network error", "Fail to claim one of the mails. Please try again.", "Ok", null, true, false);
			return;
		}

		// if contain summon units -> summon animation panel
		// else reward collection panel
		List<UserUnitData> summonedUnits = new List<UserUnitData>();
		// Walks backwards so RemoveAt(i) cannot shift entries not yet visited. A summon reward
		// with Qty 3 becomes three UserUnitData sharing UnitNum from Params[0] and AttrType from
		// Params[1], and is then removed.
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
				// Only units with a positive IsToastWhenSummon are broadcast through ChatService.
				if (unitData.IsToastWhenSummon > 0)
				{
					SolvaraMonoSingleton<ChatService>.Instance.UnitBroadcast(summonedUnits[i], UserUnitChatBroadcastType.Summon);
				}
			}
		}

		// Independent of the summon branch, so a result that mixes summons with other rewards
		// opens both panels.
		if (0 < rewards.Count)
		{
			SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.Rewards = rewards.ToArray();
			SolvaraMonoSingletonPanel<RewardCollectionPanel>.Instance.AnimateIn();

			// refresh so if we have unclaimed stamina item we can re-accept again
			SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
		}
	}

	private void HandleAcceptAllMailBtnOnClick()
	{
		if (SolvaraMonoSingleton<MailService>.Instance.MailList.Count <= 0)
		{
			return;
		}

		List<MailData> mailsToAccept = new List<MailData>(SolvaraMonoSingleton<MailService>.Instance.MailList.Count);
		for (int i = 0; i < SolvaraMonoSingleton<MailService>.Instance.MailList.Count; i++)
		{
			// Unit, PremiumSummon, RarePremiumSummon and Stamina rewards are skipped, so those
			// mails can only be accepted through their own row button. If nothing qualifies, no
			// request is sent.
			if (SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.Unit &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.PremiumSummon &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.RarePremiumSummon &&
			    SolvaraMonoSingleton<MailService>.Instance.MailList[i].Reward.Type != RewardData.RewardTypeEnum.Stamina)
			{
				mailsToAccept.Add(SolvaraMonoSingleton<MailService>.Instance.MailList[i]);
			}
		}

		if (mailsToAccept.Count <= 0)
		{
			return;
		}

		SolvaraMonoSingleton<MailService>.Instance.AcceptMail(mailsToAccept.ToArray());
		_quickScroll.RefreshContent(true);
	}

	#endregion

	protected override void OnDestroy()
	{
		// Unsubscribes only when the MailService Reference is non-null.
		if (SolvaraMonoSingleton<MailService>.Reference != null)
		{
			SolvaraMonoSingleton<MailService>.Instance.OnMailboxChangeComplete -= HandleOnMailboxChangeComplete;
			SolvaraMonoSingleton<MailService>.Instance.OnMailAcceptComplete -= HandleOnMailAcceptComplete;
		}

		base.OnDestroy();
	}

	private void HandleOnMailboxChangeComplete(bool success, List<RewardData> rewards)
    {
        // Mailbox changes are ignored while the panel is hidden, because AnimateIn refreshes on
        // the next show.
        if (!_isShowing) return;
        
        SolvaraMonoSingleton<MailService>.Instance.MailList
			.Sort((x, y) =>
			      {
				      int result = y.SortPriority.CompareTo(x.SortPriority);
				      if (result != 0)
				      {
					      return result;
				      }

				      return y.MongoId.CompareTo(x.MongoId);
			      });

		_quickScroll.RefreshContent(true);
	}

	private void HandleBackBtnOnClick()
	{
		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
	}

	/// <summary>
	/// Called by the scroll area for each row index. Row 0 also toggles the empty-mailbox notice
	/// and sets the content length to MailList.Count, but it skips setting the length when the list
	/// is empty. An index at or past the count hides the row.
	/// </summary>
	private void HandleScrollAreaRequestUpdate(int idx, SolvaraMonoBehaviour scrollItemBase)
	{
		var mailsList = SolvaraMonoSingleton<MailService>.Instance.MailList;

		if (idx == 0)
		{
			if (mailsList.Count <= 0)
			{
				_noMailNotificationGO.gameObject.SetActive(true);
			}
			else
			{
                _noMailNotificationGO.gameObject.SetActive(false);
				_quickScroll.SetContentLength(mailsList.Count);
			}
		}

		if (mailsList.Count <= idx)
		{
			scrollItemBase.gameObject.SetActive(false);
			return;
		}

		MailListScrollItem scrollItem = scrollItemBase as MailListScrollItem;
		scrollItem.gameObject.SetActive(true);

		scrollItem.MailTitle.text       = mailsList[idx].Title;
		scrollItem.MailDescription.text = mailsList[idx].Body;

        // 1209600 seconds is 14 days. A positive ExpiryTime can only shorten that: with Timestamp
        // 1,000,000 and ExpiryTime 1,500,000 the result is min(2,209,600, 1,500,000) = 1,500,000.
        int expiryTimestamp = mailsList[idx].Timestamp + 1209600; // default 2 weeks
		if (mailsList[idx].ExpiryTime > 0)
		{
			expiryTimestamp = Mathf.Min(mailsList[idx].Timestamp + 1209600, mailsList[idx].ExpiryTime);
		}
		// Remaining time is measured against the server timestamp from GeneralService, not the
		// device clock.
		int timeInSec = expiryTimestamp - SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
		scrollItem.ExpiryTextMesh.text = "Expires in " + Utility.SecondsToString(timeInSec, true);

		if (mailsList[idx].Reward != null)
		{
			// A quantity of 1 leaves the label blank; 2 or more is shown as a number.
			scrollItem.QtyTextMesh.text = mailsList[idx].Reward.Qty > 1 ? mailsList[idx].Reward.Qty.ToString() : string.Empty;

			scrollItem.Icon.gameObject.SetActive(true);
			// Unit and Shard rewards take a per-unit sprite collection and use Params[0] as the
			// sprite name, so unit 42 maps to sprite "42". Other types use ItemIcon from
			// _guiCollection.
			if (mailsList[idx].Reward.Type == RewardData.RewardTypeEnum.Unit ||
			    mailsList[idx].Reward.Type == RewardData.RewardTypeEnum.Shard)
			{
				// item icon
				tk2dSpriteCollectionData iconDataFile = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(mailsList[idx].Reward.Params[0]);
				scrollItem.Icon.SetSprite(iconDataFile, mailsList[idx].Reward.Params[0].ToString());
			}
			else
			{
				// item icon
				scrollItem.Icon.SetSprite(_guiCollection, mailsList[idx].Reward.ItemIcon);
			}

			// icon overlay
			string iconOverlay = mailsList[idx].Reward.IconOverlay;
			// A null overlay hides the overlay sprite, so a recycled row does not keep an earlier
			// mail's overlay.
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

		// Set on every drawn row so the receive button accepts exactly the mail displayed.
		scrollItem.AttachedMail = mailsList[idx];
	}

	#region Event Handler for Mail List Scroll Item

	/// <summary>
	/// Sends a one-element accept request for the row's mail and redraws at once; the outcome
	/// arrives in HandleOnMailAcceptComplete.
	/// </summary>
	private void HandleMailListScrollItemReceiveMailBtnClicked(MailListScrollItem scrollItem)
	{
		SolvaraMonoSingleton<MailService>.Instance.AcceptMail(new MailData[] {scrollItem.AttachedMail});
		_quickScroll.RefreshContent(true);
	}

	#endregion
}
