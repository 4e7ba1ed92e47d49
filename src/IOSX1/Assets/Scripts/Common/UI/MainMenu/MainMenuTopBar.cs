/*
 * Runs the main menu top bar: it shows level, experience, currencies, stamina, the leader icon and
 * a scrolling side bar of sale packages. Start waits one frame at a time until each service
 * reports ready, then wires the buttons and subscribes to currency and IAP events. It then calls
 * UpdateUI, fills the side bar through UpdateLeftBarUI and starts UpdateLivesCoroutine. That
 * coroutine polls twice a second, regenerates stamina from server time, writes it back into the
 * user's currencies and queues a local notification. Side bar items are pooled clones of the first
 * serialized item. PackageItemPromptCoroutine auto-opens a package or a subscription offer,
 * throttled by a last-prompt timestamp that is saved locally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MainMenuTopBar : SolvaraMonoSingleton<MainMenuTopBar>
{
	public TMPro.TextMeshPro LevelTextMesh;
	public TMPro.TextMeshPro NameTextMesh;
	public TMPro.TextMeshPro ExpPercentTextMesh;
	public tk2dUIProgressBar ExpProgressBar;
	public TMPro.TextMeshPro StaminaTextMesh;
	public tk2dUIProgressBar StaminaProgressBar;
	public TMPro.TextMeshPro StaminaCooldownTextMesh;
	public TMPro.TextMeshPro CoinsTextMesh;
	public TMPro.TextMeshPro GemsTextMesh;
	public TMPro.TextMeshPro OrbsTextMesh;
	public tk2dUIItem NameChangeBtn;
	public tk2dUIItem LeaderUnitBtn;
	public tk2dSprite LeaderUnitIcon;
	public tk2dUIItem ShopBtn;
	public tk2dUIScrollableArea PackagesSaleScrollArea;
	public GameObject PackageArrowIndicatorGO;
	
	/// <summary>
	/// Pool of side bar items. Index 0 must be assigned in the inspector: Start binds its button
	/// directly, and UpdateLeftBarUI clones it as the template for every extra item. Items beyond
	/// the current package count stay in the list, hidden, for reuse.
	/// </summary>
	[SerializeField]
	private List<LeftBarScrollItem> _instantiatedScrollItems = new List<LeftBarScrollItem>();
	
	private Job _updateLivesJob;
	/// <summary>
	/// Starts at -1, which no stamina count equals, so the first pass of the stamina loop always
	/// writes the labels and schedules a notification.
	/// </summary>
	private int _displayedStaminaValue = -1;
	/// <summary>
	/// True between a scroll item's press and release, and read through IsLeftBarActive.
	/// </summary>
	private bool _isLeftBarActive;
	
	
	/// <summary>
	/// The later code reads user data, server time, package data and icon collections, so each loop
	/// yields until its service is ready, in this order.
	/// </summary>
	private IEnumerator Start()
	{
		// Wait till initialised
		while (!PersistentDataController.Instance.IsInitialised)
		{
			yield return null;
		}
		while (!GeneralService.Instance.IsServerClockLoaded)
		{
			yield return null;
		}
		while (!UserDataService.Instance.IsUserDataPulled)
		{
			yield return null;
		}
		while (!IAPService.Instance.IsPackageDataPulled)
		{
			yield return null;
		}
		while (!DynamicAssetsManager.Instance.IsLoadingComplete)
		{
			yield return null;
		}
		
		// Update buttons
		LeaderUnitBtn.OnClick += () =>
		{
			DialogPanel.Instance.AnimateIn();
			DialogPanel.Instance.UpdatePanel("Change Leader Unit", "Change the unit your friends can bring into battle?", "Yes", "No", true, true);
			// These handlers are added on every leader click, and both handlers remove the pair,
			// so they stay on the shared dialog for one answer only.
			DialogPanel.Instance.OkBtn.OnClick += HandleChangeLeaderOkOnClick;
			DialogPanel.Instance.CancelBtn.OnClick += HandleChangeLeaderCancelOnClick;
		};
		
		ShopBtn.OnClick += () =>
		{
			ShopPanel.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
			ShopPanel.Instance.AnimateIn();
		};
		
		NameChangeBtn.OnClick += () =>
		{
			ChangeNamePanel.Instance.AnimateIn();
		};
		
		
		// Register Events
		PersistentDataController.Instance.User.Currencies.OnCurrenciesUpdated += HandleOnCurrenciesUpdateEvent;
		
		// Update UI
		UpdateUI();
		
		// get all packages
		
		IAPService.Instance.OnTransactionComplete += HandleOnTransactionComplete;
		IAPService.Instance.OnIAPPackagesPulled += UpdateLeftBarUI;
		// Only the template item is bound here; clones get the same three handlers when
		// UpdateLeftBarUI creates them.
		_instantiatedScrollItems[0].Btn.OnClickUIItem += HandleClickOnScrollItem;
		_instantiatedScrollItems[0].Btn.OnDown += HandleScrollItemOnDown;
		_instantiatedScrollItems[0].Btn.OnRelease += HandleScrollItemOnRelease;
		UpdateLeftBarUI();
		// The stamina loop itself also waits until the server timestamp is positive.
		Job.Make(UpdateLivesCoroutine());
	}
	
	
	
	
	
	private void HandleChangeLeaderOkOnClick()
	{
		DialogPanel.Instance.OkBtn.OnClick -= HandleChangeLeaderOkOnClick;
		DialogPanel.Instance.CancelBtn.OnClick -= HandleChangeLeaderCancelOnClick;
		
		// Skip out first
		if (UnitsInventoryPanel.Instance.IsShowing)
		{
			UnitsInventoryPanel.Instance.AnimateOut(true);
			ContinuationManager.Add(0.7f, () =>
			                        {
				UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectLeader;
				UnitsInventoryPanel.Instance.AnimateIn();
			});
		}
		else
		{
			UnitsInventoryPanel.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectLeader;
			UnitsInventoryPanel.Instance.AnimateIn();
		}
	}
	
	private void HandleChangeLeaderCancelOnClick()
	{
		DialogPanel.Instance.OkBtn.OnClick -= HandleChangeLeaderOkOnClick;
		DialogPanel.Instance.CancelBtn.OnClick -= HandleChangeLeaderCancelOnClick;
	}
	
	protected override void OnDestroy()
	{
		// Unsubscribes only from singletons whose Reference is still set.
		if (PersistentDataController.Reference)
		{
			PersistentDataController.Instance.User.Currencies.OnCurrenciesUpdated -= HandleOnCurrenciesUpdateEvent;
		}
		if (IAPService.Reference)
		{
			IAPService.Instance.OnTransactionComplete -= HandleOnTransactionComplete;
			IAPService.Instance.OnIAPPackagesPulled -= UpdateLeftBarUI;
		}
		
		base.OnDestroy();
	}
	
	
	
	private void HandleOnCurrenciesUpdateEvent()
	{
		UpdateUI();
	}
	
	/// <summary>
	/// Rebuilds every label except stamina from the current user data; it is called once from Start
	/// and again on each currency update.
	/// </summary>
	public void UpdateUI()
	{
		// Update labels
		UserData user = PersistentDataController.Instance.User;
		
		int level = user.Progression.CalculateCurLvl();
		
		LevelTextMesh.text = "Lv" + level;
		NameTextMesh.text = user.Name;
		
		// Below max level the fraction goes to the bar and shows as a percent with one decimal,
		// e.g. 0.4567 gives 45.7%. At max level the bar is pinned full and reads MAX.
		if (level < GameGlobals.MaxUserLevel)
		{
			float percentage = user.Progression.CalculateExpPercentageToReachNxtLvl();
			ExpPercentTextMesh.text = percentage.ToString("0.0%");
			ExpProgressBar.Value = percentage;
		}
		else
		{
			ExpPercentTextMesh.text = "MAX";
			ExpProgressBar.Value = 1.0f;
		}

        // n0 gives group separators and no decimals, e.g. 1234567 becomes 1,234,567 in a culture
        // that uses commas.
        CoinsTextMesh.text = user.Currencies.Coins.ToString("n0");
        GemsTextMesh.text = user.Currencies.Gems.ToString("n0");
        OrbsTextMesh.text = user.Currencies.Orbs.ToString("n0");

        // Set blank or update leader's icon
        if (user.LeaderUnit != null)
		{
			tk2dSpriteCollectionData leaderSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(user.LeaderUnit.UnitNum);
			LeaderUnitIcon.SetSprite(leaderSpriteCollection, user.LeaderUnit.UnitNum.ToString());
		}
		else
		{
			// With no leader, the blank sprite is looked up in the icon collection for unit 1.
			tk2dSpriteCollectionData leaderSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(1);
			LeaderUnitIcon.SetSprite(leaderSpriteCollection, "blank");
		}
	}
	
	
	
	
	/// <summary>
	/// Regenerates stamina on a fixed interval measured from LastStamRegen against the server
	/// clock. It writes both values back to the user's currencies and refreshes the stamina display
	/// and the full-stamina notification.
	/// </summary>
	private IEnumerator UpdateLivesCoroutine()
	{
		while (GeneralService.Instance.ServerTimestamp <= 0)
		{
			yield return null;
		}
		
		// Cache values
		UserData userData = PersistentDataController.Instance.User;
		// Level and cap are read once, so a level-up while this loop runs does not change the cap
		// it uses.
		int playerLevel = userData.Progression.CalculateCurLvl();
		int staminaCap = UserCurrencies.GetMaxStaminaAtLvl(playerLevel);
		int curStamina = userData.Currencies.Stamina;
		int lastTimeLifeWasGained = userData.Currencies.LastStamRegen;
		int curTime = GeneralService.Instance.ServerTimestamp;
		int timeToNextLifeGain = GameGlobals.LifeGainInterval - (curTime - lastTimeLifeWasGained);
		
		// A destroyed Unity component compares equal to null, so the loop ends once this bar is
		// destroyed.
		while (this != null)
		{
			// Update cached value to make sure it's always up to date
			curStamina = userData.Currencies.Stamina;
			if (curStamina < staminaCap)
			{
				lastTimeLifeWasGained = userData.Currencies.LastStamRegen;
				curTime = GeneralService.Instance.ServerTimestamp;
				// With interval 300, last regen 1000 and now 1100, this gives 300 - 100 = 200
				// seconds left.
				timeToNextLifeGain = GameGlobals.LifeGainInterval - (curTime - lastTimeLifeWasGained);
				
				// Update display for cooldown
				if (timeToNextLifeGain >= 0)
				{
					// E.g. 200 s shows as 3:20.
					int min = (timeToNextLifeGain / 60); // div
					int secs = timeToNextLifeGain % 60; // rem
					StaminaCooldownTextMesh.text = min + ":" + secs.ToString("00");
				}
				
				
				// Gain life
				if (timeToNextLifeGain <= 0)
				{
					int timePassedSinceLifeGain = curTime - lastTimeLifeWasGained; // seconds
					int lifeGained = timePassedSinceLifeGain / GameGlobals.LifeGainInterval; // div
					
					// If the gain would reach the cap, stamina is clamped to the cap and the regen
					// clock restarts at now.
					if ((lifeGained + curStamina) >= staminaCap)
					{
						userData.Currencies.Stamina = staminaCap;
						curStamina = staminaCap;
						
						userData.Currencies.LastStamRegen = curTime;
						lastTimeLifeWasGained = curTime;
						
						if (Debug.isDebugBuild)
						{
							Debug.Log("Regen to full lives");
						}
					}
					else
					{
						// Check the extra bonus that wasn't added
						int newLastTimeLifeWasGained = (lifeGained * GameGlobals.LifeGainInterval) + lastTimeLifeWasGained;
						userData.Currencies.LastStamRegen = newLastTimeLifeWasGained;
						lastTimeLifeWasGained = newLastTimeLifeWasGained;
						
						userData.Currencies.Stamina += lifeGained;
						curStamina = userData.Currencies.Stamina;
					}
				}
			}
			else if (StaminaCooldownTextMesh.text.Length > 2)
			{
				StaminaCooldownTextMesh.text = string.Empty;
			}
			
			// Update display for stamina
			if (_displayedStaminaValue != curStamina)
			{
				_displayedStaminaValue = curStamina;
				StaminaTextMesh.text = userData.Currencies.Stamina + "/" + staminaCap;
				StaminaProgressBar.Value = userData.Currencies.Stamina / (float) staminaCap;
				
				// Schedule local notification
				if (curStamina >= staminaCap)
				{
					SolvaraLocalNotification.EmptyLivesFullLocalNotification();
				}
				else
				{
					// Time until full: e.g. interval 300, 5 points missing and 100 s already
					// elapsed gives 1500 - 100 = 1400 s.
					int fullLifeTimeInSecs = GameGlobals.LifeGainInterval * (staminaCap - curStamina);
					fullLifeTimeInSecs -= (GeneralService.Instance.ServerTimestamp - lastTimeLifeWasGained);
					SolvaraLocalNotification.QueueLivesFullLocalNotification(fullLifeTimeInSecs);
				}
			}
			
			yield return new WaitForSeconds(0.5f);
		}
	}
	
	// IAP service
	public void UpdateLeftBarUI()
	{
		// The bar stays hidden while packages are unpulled, or while the tutorial has neither a
		// cleared timestamp nor stage "1-2-1" among the cleared stages.
		if (IAPService.Instance.IAPPackages == null || ((PersistentDataController.Instance.User.Progression.TutorialClearedTimestamp <= 0) && (!PersistentDataController.Instance.User.Progression.StagesCleared.ContainsKey("1-2-1")))) // Check if tutorial is completed
		{
			PackagesSaleScrollArea.gameObject.SetActive(false);
			return;
		}
		else
		{
			PackagesSaleScrollArea.gameObject.SetActive(true);
		}
		
		IAPService.Instance.FilterIAPPackages();
		List<IAPService.IAPPackage> packages = IAPService.Instance.IAPPackages;

		// Instantiate the items we need, reuse old gameobjects
		for (int i = 0; i < packages.Count; ++i)
		{
			LeftBarScrollItem scrollItem;
			
			// Create scroll item prefab
			if (i >= _instantiatedScrollItems.Count)
			{
				// Create new instance of scroll item prefab
				
				LeftBarScrollItem referenceItem = _instantiatedScrollItems[0];
				
				// Each clone sits 190 units below the template per item already pooled, matching
				// the 190-per-item content length set below.
				GameObject itemGameObj = (GameObject) GameObject.Instantiate(referenceItem.gameObject, new Vector3(referenceItem.transform.position.x, referenceItem.transform.position.y - (_instantiatedScrollItems.Count * 190f), referenceItem.transform.position.z), Quaternion.identity);
				itemGameObj.SetActive(true);
				scrollItem = itemGameObj.GetComponent<LeftBarScrollItem>();
				_instantiatedScrollItems.Add(scrollItem);
				
				scrollItem.transform.parent = referenceItem.transform.parent;
				
				scrollItem.Btn.OnClickUIItem += HandleClickOnScrollItem;
				scrollItem.Btn.OnDown += HandleScrollItemOnDown;
				scrollItem.Btn.OnRelease += HandleScrollItemOnRelease;
			}
			// Update old scroll item
			else
			{
				scrollItem = _instantiatedScrollItems[i];
				scrollItem.gameObject.SetActive(true);
			}
			
			// Update visuals
			if (packages[i].PackageIngameSpriteName != null)
			{
				scrollItem.IconSprite.SetSprite(packages[i].PackageIngameSpriteName);
			}
			scrollItem.AssociatedIAPPackageData = packages[i];
			
			// The countdown is stopped before it is started, so a reused item never runs two
			// countdowns.
			scrollItem.StopCountdown();
			scrollItem.StartCountdown();
		}
		
		// Hide unused prefabs
		for (int i = packages.Count; i < _instantiatedScrollItems.Count; ++i)
		{
			_instantiatedScrollItems[i].AssociatedIAPPackageData = null;
			_instantiatedScrollItems[i].StopCountdown();
			_instantiatedScrollItems[i].gameObject.SetActive(false);
		}
		
		PackagesSaleScrollArea.ContentLength = 190f * packages.Count;

		// The arrow shows only when there are more than four packages.
		PackageArrowIndicatorGO.SetActive(packages.Count > 4);
	}

	private void HandleOnTransactionComplete(PurchasableItem item)
	{
		// Ids with this prefix leave the bar alone. A subscription purchase also refetches package
		// data and then auto-opens the package whose id is given.
		if (item.Id.StartsWith("caromgem")) return;

		UpdateLeftBarUI();
		if (item.Id.StartsWith("caromsubscription"))
		{
			IAPService.Instance.GetIAPPackageData(() => { StartCoroutine(PackageItemPromptCoroutine("carompackagepostsubscription")); });
		}
	}

	/// <summary>
	/// Auto click the packages
	/// </summary>
	public IEnumerator PackageItemPromptCoroutine(string productId = null)
	{

		// With no productId, opens the first side bar item whose prompt cooldown has passed. With
		// a productId, opens the item with that id. If nothing matches, it falls through to the
		// subscription offer below.
		while (!IAPService.Instance.IsPackageDataPulled)
		{
			yield return null;
		}

		float timePassed = 0;

		for (int i = 0; i < _instantiatedScrollItems.Count; i++)
		{
			if (productId == null)
			{
				// The cooldown is one fifth of the package's run time, capped at two hours. E.g. a
				// 5-day package gives 86400 s, so the 7200 s cap applies.
				if (_instantiatedScrollItems[i].AssociatedIAPPackageData != null 
					&& GeneralService.Instance.TryGetServerTime - PersistentDataController.Instance.UserPref.LastIAPPackagePromptTimestamp >
					Mathf.Min((_instantiatedScrollItems[i].AssociatedIAPPackageData.EndTimestamp - _instantiatedScrollItems[i].AssociatedIAPPackageData.StartTimestamp) / 5, Power2.SECONDS_IN_HOUR * 2))
				{
					// timePassed is shared by every wait in this coroutine, so all texture waits
					// together last at most about 10 s. After that the click goes ahead without a
					// texture.
					while (_instantiatedScrollItems[i].AssociatedIAPPackageData.PackageTexture == null && timePassed < 10)
					{
						timePassed += Time.deltaTime;
						yield return null;
					}


					// Opening an item records the prompt time and saves it locally, which restarts
					// the cooldown for all later prompts.
					_instantiatedScrollItems[i].Btn.SimulateClick();
					PersistentDataController.Instance.UserPref.LastIAPPackagePromptTimestamp = GeneralService.Instance.TryGetServerTime;
					PersistentDataController.Instance.SaveLocalData();
					yield break;
				}
			}
			else if (_instantiatedScrollItems[i].AssociatedIAPPackageData != null && _instantiatedScrollItems[i].AssociatedIAPPackageData.PackageId.Equals(productId))
			{
				while (_instantiatedScrollItems[i].AssociatedIAPPackageData.PackageTexture == null && timePassed < 10)
				{
					timePassed += Time.deltaTime;
					yield return null;
				}

				_instantiatedScrollItems[i].Btn.SimulateClick();
				PersistentDataController.Instance.UserPref.LastIAPPackagePromptTimestamp = GeneralService.Instance.TryGetServerTime;
				PersistentDataController.Instance.SaveLocalData();
				yield break;
			}
		}
	
		// This offer is shown once the server time is within three days of the subscription end,
		// or past it, and more than two hours have passed since the last prompt.
		if (GeneralService.Instance.TryGetServerTime > PersistentDataController.Instance.User.IAPRecords.EndSubscriptionTimestamp - GameGlobals.SecondsInDays * 3 &&
		    GeneralService.Instance.TryGetServerTime - PersistentDataController.Instance.UserPref.LastIAPPackagePromptTimestamp > Power2.SECONDS_IN_HOUR * 2)
		{
			IAPService.IAPPackage package = null;
			// The last subscription whose name contains "30" wins.
			for (int i = 0; i < IAPService.Instance.IAPSubscriptions.Count; i++)
			{
				if (IAPService.Instance.IAPSubscriptions[i].PackageName.Contains("30"))
				{
					package = IAPService.Instance.IAPSubscriptions[i];
				}
			}

			if (package == null)
			{
				yield break;
			}

			// A null texture and an 8 by 8 texture are treated alike. The offer is dropped if
			// neither changes within the remaining wait.
			while ((package.PackageTexture == null || (package.PackageTexture.height == 8 && package.PackageTexture.width == 8)) && timePassed < 10)
			{
				timePassed += Time.deltaTime;
				yield return null;
			}
			
			if (package.PackageTexture == null || (package.PackageTexture.height == 8 && package.PackageTexture.width == 8))
			{
				yield break;
			}
			
			ShopPackagePanel.Instance.PackageData = package;
			ShopPackagePanel.Instance.AnimateIn();
			PersistentDataController.Instance.UserPref.LastIAPPackagePromptTimestamp = GeneralService.Instance.TryGetServerTime;
			PersistentDataController.Instance.SaveLocalData();
		}
	}

	/// <summary>
	/// Items cleared by UpdateLeftBarUI have no package data, so clicks on them do nothing.
	/// </summary>
	private void HandleClickOnScrollItem(tk2dUIItem obj)
	{
		LeftBarScrollItem scrollItem = obj.GetComponent<LeftBarScrollItem>();
		if (scrollItem.AssociatedIAPPackageData != null)
		{
			ShopPackagePanel.Instance.PackageData = scrollItem.AssociatedIAPPackageData;
			ShopPackagePanel.Instance.AnimateIn();
		}
	}
	
	public bool IsLeftBarActive
	{
		get
		{
			return _isLeftBarActive;
		}
	}
	
	private void HandleScrollItemOnDown()
	{
		_isLeftBarActive = true;
	}
	
	private void HandleScrollItemOnRelease()
	{
		_isLeftBarActive = false;
	}
}
