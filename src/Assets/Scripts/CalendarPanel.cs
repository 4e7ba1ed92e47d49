/*
 * Shows a 28-cell monthly login calendar and automatically claims today's reward when it opens.
 * AnimateIn rebuilds the cells only on first display or when the rewards object from
 * FindCalendarRewards changes, and it resets the month's collection count when the server month
 * moves past the last collection. After that it always calls AutoClaimCalendarItem. That method
 * asks UserDataService to collect a reward, and its callback animates the newly claimed cell. The
 * cell array, the cached rewards and the collection count in PersistentDataController are shared
 * by all of these steps.
 */
using System;
using UnityEngine;

public class CalendarPanel : NonStackablePanel<CalendarPanel>
{
	[SerializeField] TMPro.TextMeshPro _monthTextMesh;
	[SerializeField] TMPro.TextMeshPro _daysLoggedInTextMesh;
	[SerializeField] CalendarItem _itemTemplate;

	bool _isInitialised;
	CalendarData _calendarData;
	/// <summary>
	/// Holds one cell per reward day; index 0 is the scene template and indices 1 to 27 are clones
	/// made in AnimateIn.
	/// </summary>
	CalendarItem[] _calendarItems = new CalendarItem[28];

	#region Callbacks
	/// <summary>
	/// Inside the main menu scene the home button of the bottom bar handles closing; in any other
	/// scene the panel animates itself out.
	/// </summary>
	private void HandleBackBtnOnClick()
	{
		if(Application.loadedLevelName.Equals("MainMenuScene", StringComparison.Ordinal) == true)
		{
			SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
		}
		else
		{
			AnimateOut(true);
		}
	}
	#endregion

	#region Private
	/// <summary>
	/// Claims only when fewer than 28 days are collected and the server's day number is greater
	/// than the day of the last collection, so a second open on the same day does nothing.
	/// </summary>
	private void AutoClaimCalendarItem()
	{
		int currServerTime = SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime;

		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth < 28 &&
			Utility.UnixTimeToDay(currServerTime) > Utility.UnixTimeToDay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp))
		{
			SolvaraMonoSingleton<UserDataService>.Instance.CollectCalendarReward(_calendarData.Id, Utility.UnixTimestampToDateTime(currServerTime), delegate {

				// Uses count minus one as the cell index, so it relies on the count already
				// including the new claim when the callback runs; for example a fifth claim
				// animates cell 4.
				var item = _calendarItems[SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth - 1];
				SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.Overlay.gameObject, 1.5f, 0, 0.4f, null, 0, true);
				item.Overlay.gameObject.SetActive(true);
				// The overlay fades to 0.4 alpha over 1.5 s. After a 0.5 s delay the claimed text
				// fades in, the label is refreshed, and the text scales to 60. It then scales back
				// to 31.5 after another 0.3 s.
				Go.to(item.ClaimedTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(60)).setDelay(0.5f).setEaseType(EaseType.QuadIn).onComplete((a) => {
					Go.to(item.ClaimedTextMesh, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(31.5f)).setDelay(0.3f).setEaseType(EaseType.QuadIn));
				}).onStart( (a) => {
					SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(item.ClaimedTextMesh.gameObject, 0.3f, 0, 1, null, 0, true);	
					item.ClaimedTextMesh.gameObject.SetActive(true);
					_daysLoggedInTextMesh.text = "Days logged in: <#4dfe77><size=68>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth + "</size></color> Day(s)";
				}));
			});
		}
	}

	/// <summary>
	/// Turns on the overlay for each cell whose index is below the collected count and turns it off
	/// for the rest.
	/// </summary>
	private void UpdateOverlay()
	{
		for(int i = 0; i < 28; i++)
		{
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth > i)
			{
				_calendarItems[i].Overlay.gameObject.SetActive(true);
			}
			else
			{
				_calendarItems[i].Overlay.gameObject.SetActive(false);
			}
		}
	}
	#endregion

	#region Unity Callbacks
	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		bool newMonth = false;

		// A change in the rewards data counts as a new month, but only after the first
		// initialisation; on the first open newMonth stays false.
		if(_calendarData != SolvaraMonoSingleton<PersistentDataController>.Instance.User.FindCalendarRewards())
		{
			_calendarData = SolvaraMonoSingleton<PersistentDataController>.Instance.User.FindCalendarRewards();
			newMonth = _isInitialised;

			// The year test covers the wrap from December to January, where the month test alone
			// fails because 1 > 12 is false.
			if(Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime).Year > Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp).Year ||
				Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime).Month > Utility.UnixTimestampToDateTime(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp).Month)
			{
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth = 0;
			}
		}

		// Closes instead of drawing when there is no reward data or all 28 days are claimed. The
		// early return also skips the auto-claim.
		if(_isInitialised == false || newMonth == true)
		{
			// Safe check to make sure we don't have anymore dates to collect
			if(_calendarData == null || SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth >= 28)
			{
				AnimateOut(true);
				return;
			}

			_isInitialised = true;

			// Only add these event handlers and generate the calendar cells once.
			if(newMonth == false)
			{
				// The back-button handler is added once here, so later opens and new months do not
				// subscribe it again.
				_backBtn.OnClick += HandleBackBtnOnClick;

				// Generate the other-cells
				_calendarItems[0] = _itemTemplate;

				for(int indexIdx = 1; indexIdx < 28; indexIdx++)
				{
					// Lays the clones out in 7 columns, 110 units apart, and in rows that go 160
					// units down. For example, index 9 sits in column 2, row 1, at template x+220
					// and y-160.
					var tempItemGO = Instantiate(_itemTemplate.gameObject, new Vector3(_itemTemplate.transform.position.x + (indexIdx%7)*110, _itemTemplate.transform.position.y - (indexIdx/7)*160, _itemTemplate.transform.position.z), Quaternion.identity) as GameObject;
					_calendarItems[indexIdx] = tempItemGO.GetComponent<CalendarItem>();
					_calendarItems[indexIdx].transform.parent = _itemTemplate.transform.parent;
				}
					
			}


			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.Arabic)
			{
				_daysLoggedInTextMesh.text = "Days logged in: <#4dfe77><size=68>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth + "</size></color> Day(s)";
			}
			else
			{

				bool valid = true;
				// The whole English sentence, with the count inside it, is translated first. The
				// plain count in the result is then replaced by its coloured, resized form.
				string required = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("Days logged in: <#4dfe77><size=68>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString() + "</size></color> Day(s)", ref valid);
				required = required.Replace(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth.ToString(), "<#4dfe77><size=68>" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth + "</size></color>");
				_daysLoggedInTextMesh.text = required;
			}

			_monthTextMesh.text = Utility.MonthToString(_calendarData.Month);

			for(int rewardIndex = 0; rewardIndex < 28; rewardIndex++)
			{
				// Unit rewards take their icon from the unit's sprite collection, with Params[0]
				// as the sprite name. Other rewards use their ItemIcon.
				if(_calendarData.CalendarReward[rewardIndex].Reward.Type != RewardData.RewardTypeEnum.Unit)
				{
					_calendarItems[rewardIndex].IconSprite.SetSprite(_calendarData.CalendarReward[rewardIndex].Reward.ItemIcon);
				}
				else
				{
					var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(_calendarData.CalendarReward[rewardIndex].Reward.Params[0]);
					_calendarItems[rewardIndex].IconSprite.SetSprite(iconSpriteCollection, _calendarData.CalendarReward[rewardIndex].Reward.Params[0].ToString());
				}

				// The quantity label stays empty for a quantity of 1 or less.
				_calendarItems[rewardIndex].QtyTextMesh.text = _calendarData.CalendarReward[rewardIndex].Reward.Qty > 1 ? _calendarData.CalendarReward[rewardIndex].Reward.Qty.ToString() : string.Empty;
			
				//Overlay and claimed text mesh visibility
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.NumOfCalendarCollectionThisMonth > rewardIndex)
				{
					_calendarItems[rewardIndex].Overlay.gameObject.SetActive(true);
					_calendarItems[rewardIndex].ClaimedTextMesh.gameObject.SetActive(true);
				}
				else
				{
					_calendarItems[rewardIndex].Overlay.gameObject.SetActive(false);
					_calendarItems[rewardIndex].ClaimedTextMesh.gameObject.SetActive(false);
				}
			}
		}

		// Runs on every open that gets past the guard, including opens where no rebuild was
		// needed.
		AutoClaimCalendarItem();
	}
	#endregion
}
