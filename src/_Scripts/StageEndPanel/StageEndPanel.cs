/*
 * Shows the end-of-stage result panel: on defeat it lists earnings and captured units and offers
 * revive, leave, or a wait-for-host message; on victory it runs a timed reveal sequence. AnimateIn
 * closes every other open panel, reloads the player level and exp from saved progression, then
 * picks the defeat or victory layout from Team1CurHP. The victory path chains coroutines: an
 * optional star rating with per-turn statistics, then the gem, coin and exp counters, then
 * captured units one at a time, while fireworks loop until OK is clicked. _disableOkBtn makes OK
 * ignore clicks until that chain ends. Revive goes through ShopService and its completion
 * callback, and OK leaves the game through CoreGameManager.
 */
using UnityEngine;
using System.Collections;
using System;

public class StageEndPanel : StackablePanel<StageEndPanel> {
	/// <summary>
	/// Instantiated only when the gem shop is opened from the insufficient-gems dialog and no
	/// ShopPanel exists yet.
	/// </summary>
	[SerializeField]
	private ShopPanel _shopPanelPrefab;
	
	/// <summary>
	/// Shown only on the star-rating step of a victory. It is hidden again before the rewards group
	/// appears.
	/// </summary>
	[SerializeField][Space(10)]
	private GameObject _statisticsGroupGO;
	
	/// <summary>
	/// Star i is switched on once the stars progress bar passes (i + 1) / Length, so the order here
	/// is the reveal order.
	/// </summary>
	[SerializeField]
	private GameObject[] _evaluationStars;
	
	[SerializeField]
	private tk2dUIProgressBar _starsProgressBar;
	
	/// <summary>
	/// Indexed 0 to 2 directly, so it needs at least three entries, matching the first three
	/// TurnReqStars values.
	/// </summary>
	[SerializeField]
	private TMPro.TextMeshPro[] _turnsReqForStarsTextMeshes;
	
	[SerializeField]
	private TMPro.TextMeshPro _turnsTakenTextMesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _atkDmgPerTurnTextMesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _healPerTurnTextMesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _dmgTakenTurnTextMesh;
	
	/// <summary>
	/// Holds the coin, gem, exp and captured-unit display. On victory it replaces the statistics
	/// group after the star step.
	/// </summary>
	[SerializeField][Space(10)]
	private GameObject _rewardsGroupGO;
	
	[SerializeField]
	private ParticleSystem _fireworksParticleSystem;
	
	[SerializeField]
	private ParticleSystem _newUnitParticleSystem;
	
	[SerializeField]
	private GameObject _victoryTitleGO;
	
	[SerializeField]
	private Transform _victoryFlareTransform;
	
	[SerializeField]
	private Transform _victoryFlare2Transform;
	
	[SerializeField]
	private tk2dSprite _victoryTitleSprite;
	
	[SerializeField]
	private GameObject _defeatTitleGO;
	
	[SerializeField]
	private tk2dSprite _defeatTitleSprite;
	
	[SerializeField]
	private TMPro.TextMeshPro _stageAndChapterTextmesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _coinsTextmesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _gemsTextmesh;
	
	[SerializeField]
	private TMPro.TextMeshPro _expGainedTextmesh;
		
	[SerializeField]
	private SolvaraProgressBar _playerExpProgressBar;
	
	[SerializeField]
	private TMPro.TextMeshPro _playerLvlTextmesh;
		
	[SerializeField]
	private TMPro.TextMeshPro _playerExpPercentTextmesh;
	
	/// <summary>
	/// A press here can speed the animations to double time through HandleBgOnDown.
	/// </summary>
	[SerializeField]
	private tk2dUIItem _bgBtn;
		
	/// <summary>
	/// Kept visible for most of the victory sequence, but clicks do nothing until _disableOkBtn is
	/// cleared at the end of StartVictoryAnimationCoroutine.
	/// </summary>
	[SerializeField]
	private tk2dUIItem _okBtn;
	
	[SerializeField]
	private TMPro.TextMeshPro _reviveCostTextmesh;
	
	[SerializeField]
	private tk2dUIItem _reviveBtn;
	
	[SerializeField]
	private GameObject _waitForHostTextGO;
	
	/// <summary>
	/// Shown on defeat, except for the Battle Tower layout.
	/// </summary>
	[SerializeField]
	private GameObject _forfeitTextGO;
	
	/**
	 * Contain the unit icons in UI for the unit captured
	 */
	[SerializeField]
	private Transform _capturedUnitsScrollTransform;
	
	/// <summary>
	/// Kept inactive and cloned for each captured unit. The clones are parented beside it, so they
	/// share its container and scroll transform.
	/// </summary>
	[SerializeField]
	private UIStageClearPanelUnitIcon _unitIconTemplate;
		
	[SerializeField]
	private AudioClip _expIncreaseSfx;
	[SerializeField]
	private AudioClip _starsRevealSfx;
	[SerializeField]
	private AudioClip[] _fireworkSfxs;
	[SerializeField]
	private AudioClip _captureNewUnitSfx;
		
	/// <summary>
	/// Makes the language sprites and the button subscriptions happen once. The panel survives a
	/// revive and can be shown again, and repeated subscriptions would run each handler more than
	/// once per click.
	/// </summary>
	private bool _isInitialised;
	
	/**
	 * Keep track of each stage records number of gems revived so far
	 */
	private int _oneStageMostGemRetries;
	
	/// <summary>
	/// Holds only the icons made by the defeat layout, so the next AnimateIn can destroy them
	/// before it rebuilds the layout.
	/// </summary>
	private System.Collections.Generic.List<UIStageClearPanelUnitIcon> _unitIcons = new System.Collections.Generic.List<UIStageClearPanelUnitIcon>(8);
	
	/// <summary>
	/// Reloaded from progression on each AnimateIn, then advanced by ExpAnimationCoroutine as
	/// level-ups happen during the exp animation.
	/// </summary>
	private int _curLvl;
	
	/**
	 * The exp required to reach next lvl, note that _curLvlExp is not accurate as more moves while reaching level
	 * so won't be same as actual exp bar
	 **/
	private int _expToLvl;
	
	/**
	 * The exp currently AFTER gaining the exp from stage ended. Use this to display the current exp at that level
	 */
	private float _curLvlExp;
	
	public bool IsGameWon { get;set; }
	
	/// <summary>
	/// True for the whole victory sequence. HandleOkBtnClicked returns at once while it is set.
	/// </summary>
	private bool _disableOkBtn;
	
	/// <summary>
	/// Set by the OK click and never reset here. FireworksCoroutine checks it before each burst.
	/// </summary>
	private bool _stopFireworks;
	
	/// <summary>
	/// Does nothing if the panel is already showing. Otherwise it closes every other stacked panel
	/// that is showing, plus the current non-stackable one, so that only this panel stays on
	/// screen.
	/// </summary>
	public override void AnimateIn (float offset = 0f)
	{
		if ( _isShowing )
		{
			return;
		}
		
		for ( int i = 0; i < StackablePanelStacks.Stacks.Length; i++ )
		{
			if ( StackablePanelStacks.Stacks[i] != null && StackablePanelStacks.Stacks[i].IsShowing ) 
			{
				StackablePanelStacks.Stacks[i].AnimateOut(true);
			}
		}
		
		if ( NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null )
		{
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);
		}
		
		base.AnimateIn(offset);
		
		if ( !_isInitialised )
		{
			_isInitialised = true;

			// Localised title sprites reuse the current sprite name with the language name
			// appended. For example, a sprite named "title" with language French becomes
			// "title_French". English keeps the base sprite.
			if ( SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English )
			{
				_victoryTitleSprite.SetSprite(_victoryTitleSprite.CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
				_defeatTitleSprite.SetSprite(_defeatTitleSprite.CurrentSprite.name + "_" + SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage.ToString());
			}
			
			_bgBtn.OnDown += HandleBgOnDown;
			
			_okBtn.OnClick += HandleOkBtnClicked;
			
			_reviveBtn.OnClick += HandleReviveOnClick;
			
			_unitIconTemplate.gameObject.SetActive(false);
		}
		
		/**
		 * because for revive we don't destory this, so need to update the values at the start
		 */
		_curLvl = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl();
		// Exp progress is the exp held inside the current level divided by the exp needed for the
		// next one. For example, 250 of 1000 sets the bar to 0.25 and the text to "25.00%".
		_expToLvl = UserProgress.ExpRequiredToReachNextLevel(_curLvl);
		_curLvlExp = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvlExp();
		
		_playerLvlTextmesh.text = "LV " + _curLvl;
		// At or above the level cap the bar is pinned full and the text reads "MAX", so no
		// division by the next-level requirement is done.
		if ( _curLvl >= GameGlobals.MaxUserLevel )
		{
			_playerExpProgressBar.Value = 1f;
			_playerExpPercentTextmesh.text = "MAX";
		}
		else
		{
			_playerExpProgressBar.Value = _curLvlExp / _expToLvl;
			_playerExpPercentTextmesh.text = _playerExpProgressBar.Value.ToString("0.00%");
		}
		
		if ( CoreGameManager.Setup.StageData != null )
		{
			// Chapter names can contain the two characters backslash and n. These are replaced
			// with a space so that the chapter fits on one line, and a real newline then separates
			// it from the stage name.
			_stageAndChapterTextmesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ") + "\n" + CoreGameManager.Setup.StageData.Name;
		}
		
		// Clears icons left over from an earlier showing, such as the defeat screen shown before a
		// revive.
		for ( int i = 0; i < _unitIcons.Count; i++ )
		{
			Destroy(_unitIcons[i].gameObject);
		}

		_unitIcons.Clear();

		// Zero or negative team HP picks the defeat layout; anything above zero is treated as a
		// victory.
		if ( SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP <= 0 )
		{
			_defeatTitleGO.SetActive(true);
			_victoryTitleGO.SetActive(false);
			
			// On defeat, earnings are written directly as text with no counting animation.
			_coinsTextmesh.text = CoreGameManager.Earnings.CoinsEarned.ToString();
			_gemsTextmesh.text = CoreGameManager.Earnings.GemsEarned.ToString();
			
			for ( int i = 0; i < CoreGameManager.Earnings.CapturedUnits.Count; ++i )
			{
				UserUnitData userUnitData = CoreGameManager.Earnings.CapturedUnits[i];
				UnitData gameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
				
				UIStageClearPanelUnitIcon icon = Instantiate(_unitIconTemplate) as UIStageClearPanelUnitIcon;
				
				// Lays icons in four columns at x = -270, -90, 90, 270, with rows 180 apart
				// starting at y = -80. For example, i = 5 gives column 1 and row 1, which is (-90,
				// 100).
				Vector3 pos = new Vector3(i % 4 * 180 - 270, i / 4 * 180 - 80, -1);
				
				icon.transform.parent = _unitIconTemplate.transform.parent;
				icon.transform.localPosition = pos;
				
				icon.Disk.SetSprite("discSmall" + GameGlobals.UnitRarityToDiskSpriteNumber(gameUnitData.Rarity));
				icon.LowerTextMesh.text = string.Empty;
				icon.transform.localScale = Vector3.one;
				// Defeat icons show only the rarity disk. The unit picture stays hidden.
				icon.Icon.gameObject.SetActive(false);
				
				icon.gameObject.SetActive(true);
				
				_unitIcons.Add(icon);
			}
			
			_forfeitTextGO.gameObject.SetActive(true);
			
			// A non-zero player index is a co-op guest. A guest gets neither revive nor OK and is
			// told to wait for the host.
			if ( CoreGameManager.Setup.PlayerIdx > 0 )
			{
				_waitForHostTextGO.gameObject.SetActive(true);
				
				_reviveBtn.gameObject.SetActive(false);
				
				_okBtn.gameObject.SetActive(false);
			}
			else if (CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower)
			{
				//Move OkBtn to centre
				Vector3 pos = _okBtn.transform.localPosition;
				pos.x = 0;
				_okBtn.transform.localPosition = pos;
				
				_reviveBtn.gameObject.SetActive(false);
				
				_forfeitTextGO.gameObject.SetActive(false);
				_waitForHostTextGO.gameObject.SetActive(false);
			}
			else
			{
				_waitForHostTextGO.gameObject.SetActive(false);
				
				// The revive price depends on how many revives this game has used, so it rises
				// after each successful revive.
				_reviveCostTextmesh.text = GameGlobals.ReviveCost(CoreGameManager.Setup.ReviveCount.Value).ToString();
				
				_reviveBtn.gameObject.SetActive(true);
				
				_okBtn.gameObject.SetActive(true);
			}
		}
		else
		{
			_defeatTitleGO.SetActive(false);
			_victoryTitleGO.SetActive(true);
			
			// Each flare turns a full circle every 20 seconds, in opposite directions. An
			// iteration count of -1 makes the tween repeat without end.
			Go.to(_victoryFlareTransform, 20, new TweenConfig().localRotation(new Vector3(0, 0, -360), false).setIterations(-1));
			Go.to(_victoryFlare2Transform, 20, new TweenConfig().localRotation(new Vector3(0, 0, 360), false).setIterations(-1));
			
			//Move OkBtn to centre
			Vector3 pos = _okBtn.transform.localPosition;
			pos.x = 0;
			_okBtn.transform.localPosition = pos;
			
			_reviveBtn.gameObject.SetActive(false);
			
			_forfeitTextGO.gameObject.SetActive(false);
			_waitForHostTextGO.gameObject.SetActive(false);
			
			// The layout above is set up synchronously; the timed reveal runs in the coroutine.
			StartCoroutine(StartVictoryAnimationCoroutine());
		}
	}
	
	/// <summary>
	/// Doubles the game time scale to speed the reveal animations. It does nothing while OK is
	/// visible or the panel is hidden, and when Team1CurHP is below zero. The time scale goes back
	/// to 1 on an OK click, on a level-up and at the end of the victory sequence.
	/// </summary>
	private void HandleBgOnDown()
	{
		if ( SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP < 0 )
		{
			return;
		}
		
		if ( _okBtn.gameObject.activeSelf )
		{
			return;
		}
		
		if ( !_isShowing )
		{
			return;
		}
		
		Time.timeScale = 2f;
	}
	
	private void HandleOkBtnClicked()
	{
		if ( _disableOkBtn )
		{
			return;
		}
		
		// Disabling the button component keeps a second click from starting the leave-game flow
		// again.
		_okBtn.enabled = false;

		Time.timeScale = 1f;
		_stopFireworks = true;
		
		if ( SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP > 0 )
		{
			if ( !CoreGameTutorialManager.RunDemoGame )
			{
				// A friend brought in who is a stranger is offered as a new friend first. The
				// coroutine below waits for that panel to close before it leaves.
				if ( CoreGameManager.Setup.FriendBrought != null && CoreGameManager.Setup.IsFriendBroughtStranger )
				{
					SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AllowAddFriend = true;
					SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.FriendDataToDisplay = CoreGameManager.Setup.FriendBrought;
					SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.AnimateIn();	
				}
				
				StartCoroutine(WaitForFriendDetailPanelAndSubmitGameBeforeLeavingGameCoroutine());
			}
			else
			{
				//Fake completing the game
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveGame = null;
				// The demo game leaves no save behind and resets the static earnings and setup.
				// The next game therefore starts from fresh values instead of this stage's.
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
				
				CoreGameManager.Earnings = new CoreGameEarnings();
				CoreGameManager.Setup = new CoreGameSetup();
				SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
			}
		}
		else
		{
			// In co-op, the network controller is told the game is over before the incomplete
			// result is reported and the game is left.
			if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop)
			{
				SolvaraMonoSingleton<CoreGameNetworkController>.Instance.HandleGameOver(true);
			}
			
			SolvaraMonoSingleton<UserDataService>.Instance.IncompleteGame(CoreGameManager.Setup, CoreGameManager.Earnings);
			SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
		}
	}
	
	/// <summary>
	/// Checks Reference before using Instance, so the handler is removed only when a ShopService
	/// still exists during teardown.
	/// </summary>
	protected override void OnDestroy ()
	{
		if ( SolvaraMonoSingleton<ShopService>.Reference )
		{
			SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete -= HandleOnReviveTeamComplete;	
		}
		
		base.OnDestroy ();
	}
	
	private void HandleReviveOnClick ()
	{
		// The same ReviveCost formula sets the price shown in AnimateIn, so the check and the
		// displayed price agree.
		if ( SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.ReviveCost(CoreGameManager.Setup.ReviveCount.Value) )
		{
			// Removing the handler before adding it leaves exactly one subscription, however many
			// times revive is clicked.
			SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete -= HandleOnReviveTeamComplete;
			SolvaraMonoSingleton<ShopService>.Instance.OnReviveTeamComplete += HandleOnReviveTeamComplete;
			
			SolvaraMonoSingleton<ShopService>.Instance.ReviveTeam(CoreGameManager.Setup);
		}
		else
		{
			//Open Gem
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);//0 as the shopPanel will change its position back to center
			// Offset 0 because the shop panel will move the dialog back to centre.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, "You have insufficient gems. Do you wish to purchase some?", "Ok", "Cancel", true, true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleOpenGemShopOkOnClick;
		}
	}
	
	/**
	 * will be call by dialogpanel if press yes will bring to account panel
	 */ 
	private void HandleOpenGemShopOkOnClick()
	{
		// The back-button handler is attached only when this method creates the shop panel. A shop
		// panel that already exists keeps whatever handlers it has.
		if ( !SolvaraMonoSingletonPanel<ShopPanel>.Reference )
		{
			Instantiate(_shopPanelPrefab);
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.BackBtn.OnClick += HandleShopPanelBackBtnOnClick;	
		}
		
		// The shop is opened with the gems section already selected.
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(-700f);
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}
	
	private void HandleShopPanelBackBtnOnClick()
	{
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateOut(true);
	}
	
	/// <summary>
	/// Callback from ShopService.ReviveTeam. On success, the revive counter is raised before
	/// anything else, so the next revive costs the next tier.
	/// </summary>
	private void HandleOnReviveTeamComplete(bool success, string msg)
	{
		if ( success )
		{
			CoreGameManager.Setup.ReviveCount.Value++;
			
			// HP is restored and the revive title is shown 0.35 seconds later, which gives
			// AnimateOut time to start hiding this panel first.
			ContinuationManager.Add(0.35f, delegate {
				SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
				SolvaraMonoSingleton<UITurnTitleController>.Instance.ShowGameRevive();
			});
			
			if ( CoreGameManager.Setup.GameMode == GameModeEnum.Coop )
			{
				SolvaraMonoSingleton<CoreGameNetworkController>.Instance.HandleGameOver(false);
			}
			
			//This now becomes a victory game!
			AnimateOut(true);
			
			// Counts revives made while this panel instance lives, which can span several defeats
			// of the same stage. The saved record is only ever raised, never lowered.
			_oneStageMostGemRetries++;
			if ( _oneStageMostGemRetries > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostGemRetries )
			{
				//Must work offline compatibly as well
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ClientUpdated.OneStageMostGemRetries = _oneStageMostGemRetries;	
			}
		}
		else
		{
			// Offset 0 because this shows over the main shop panel.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);//0 as will be in main shop panel
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Sorry we have encountered an error. Please try again or contact customer support!", "Ok", null, true);	
		}
	}
	
	/// <summary>
	/// Runs after a victory OK click. It waits for the optional friend panel, then the optional
	/// review prompt, and only then calls LeaveGame.
	/// </summary>
	private IEnumerator WaitForFriendDetailPanelAndSubmitGameBeforeLeavingGameCoroutine()
	{
		if ( CoreGameManager.Setup.FriendBrought != null && CoreGameManager.Setup.IsFriendBroughtStranger )
		{
			while ( SolvaraMonoSingletonPanel<FriendDetailPanel>.Instance.IsShowing )
			{
				yield return null;
			}	
		}
		
		//To prevent abuse of chocking by secretly defeat then ask for review
		if ( SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP > 0 && SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() > 8
		    && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.StopAskForReview )
		{
			// The review prompt is skipped until the saved hibernate timestamp falls behind the
			// server time.
			if ( SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.AskForReviewHibernateTimestamp < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp )
			{
				SolvaraMonoSingletonPanel<AskForReviewPanel>.Instance.AnimateIn();	
				
				while ( SolvaraMonoSingletonPanel<AskForReviewPanel>.Instance.IsShowing )
				{
					yield return null;
				}
			}
		}
		
		SolvaraMonoSingleton<CoreGameManager>.Instance.LeaveGame();
	}
	
	/// <summary>
	/// Runs the victory reveal in order: optional star rating, gems, coins, exp, captured units. It
	/// ends by unlocking OK. Each step waits for the one before it, except the gem and coin
	/// counters, which overlap.
	/// </summary>
	private IEnumerator StartVictoryAnimationCoroutine()
	{
		_okBtn.gameObject.SetActive(true);
		
		// OK stays visible but ignores clicks until the whole sequence has finished.
		_disableOkBtn = true;
		
		StartCoroutine(FireworksCoroutine());
		
		if ( CoreGameManager.Setup.StageData != null )
		{
			_stageAndChapterTextmesh.text = CoreGameManager.Setup.ChapterName.Replace("\\n", " ") + "\n" + CoreGameManager.Setup.StageData.Name;
		}
		else
		{
			_stageAndChapterTextmesh.text = "Congratulations!";
		}
		
		// The star step runs only for the China region when the stage defines turn thresholds. The
		// fixed indexes below need at least three thresholds.
		if ( GameGlobals.Region == ReleaseRegion.China 
		    && CoreGameManager.Setup.StageData.TurnReqStars != null && CoreGameManager.Setup.StageData.TurnReqStars.Length > 0 )//china channel and have star system
		{
			_statisticsGroupGO.SetActive(true);
			_rewardsGroupGO.SetActive(false);
			
			_turnsReqForStarsTextMeshes[0].text = CoreGameManager.Setup.StageData.TurnReqStars[0].ToString();
			_turnsReqForStarsTextMeshes[1].text = CoreGameManager.Setup.StageData.TurnReqStars[1].ToString();
			_turnsReqForStarsTextMeshes[2].text = CoreGameManager.Setup.StageData.TurnReqStars[2].ToString();
			
			// The bar starts empty. Each star turns on as the animated bar crosses its share.
			_starsProgressBar.Value = 0f;
			
			yield return new WaitForSeconds(0.5f);
			
			//Evaluate now
			int[] turnsReq = CoreGameManager.Setup.StageData.TurnReqStars;
			int starsEarned = 0;
			int turnsTaken = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
			//Battle Tower turns
			if ( CoreGameManager.Setup.WorldType == WorldTypeEnum.BattleTower )
			{
				// Battle Tower turns also count turns already taken on the current tower stage.
				turnsTaken += SolvaraMonoSingleton<PersistentDataController>.Instance.User.BattleTower.CurStageTurnCount;
			}
			
			// Counts the thresholds, from the first, that turnsTaken does not exceed, and stops at
			// the first one it does. For example, thresholds {20, 15, 10} with 14 turns give 2
			// stars, since 14 > 10 ends the count.
			while ( starsEarned < turnsReq.Length )
			{
				if ( turnsTaken > turnsReq[starsEarned] )
				{
					break;
				}
				
				++starsEarned;
			}
			
			// For example, 2 of 3 stars fills the bar to 0.667.
			float progressBarAmt = (float)starsEarned / (float)turnsReq.Length;
			
			/**
			 * So the star shown initially is when progress bar reaches half of 1 star then act
			 */
			if ( starsEarned == 0 )
			{
				// With 3 thresholds the bar stops at 1/3/2, about 0.167. That is below the first
				// star's share, so no star turns on.
				progressBarAmt = 1f / turnsReq.Length / 2f;
			}
			
			float t = 0;
			// Each earned star adds 0.67 seconds to a 1-second base. For example, 2 stars run for
			// 2.34 seconds.
			float duration = 0.67f * starsEarned + 1;
			
			float lastTimePlayedExpUpSound = 0;
			
			// t is advanced before it is used, so on the last frame easing can be slightly above 1
			// and the bar reaches at least progressBarAmt.
			while ( t <= duration )
			{
				t += Time.deltaTime;
				
				float easing = t / duration;
				
				_starsProgressBar.Value = easing * progressBarAmt;
				
				for ( int i = 0; i < _evaluationStars.Length; ++i )
				{
					// The 0.01 margin lets a star turn on when the bar lands exactly on its share
					// despite float rounding.
					if ( i + 1 < _starsProgressBar.Value * _evaluationStars.Length + 0.01f && !_evaluationStars[i].activeSelf )
					{
						_evaluationStars[i].SetActive(true);
						
						tk2dUIAudioManager.Instance.Play(_starsRevealSfx);
					}
				}
				
				// Replays the tick sound only after the previous play has had time to finish,
				// instead of stacking it every frame.
				if ( Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length )
				{
					tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
					lastTimePlayedExpUpSound = Time.time;
				}
				
				_turnsTakenTextMesh.text = turnsTaken.ToString();
				// Damage, heal and damage-taken totals per turn count up from 0 to their final
				// values as easing goes to 1, formatted with group separators.
				_atkDmgPerTurnTextMesh.text = Mathf.RoundToInt(easing * SolvaraMonoSingleton<UIToastController>.Instance.PlayerTotalDmg / turnsTaken).ToString("n0");
				_healPerTurnTextMesh.text = Mathf.RoundToInt(easing * SolvaraMonoSingleton<UIToastController>.Instance.PlayerTotalHeal / turnsTaken).ToString("n0");
				_dmgTakenTurnTextMesh.text = Mathf.RoundToInt(easing * SolvaraMonoSingleton<UIToastController>.Instance.PlayerTotalDmgTaken / turnsTaken).ToString("n0");
				
				yield return null;
			}
			
			// Turns on every earned star straight from the star count, so the final result does
			// not depend on the bar comparison above.
			for ( int i = 0; i < _evaluationStars.Length; ++i )
			{
				if ( i + 1 <= starsEarned && !_evaluationStars[i].activeSelf )
				{
					_evaluationStars[i].SetActive(true);
					
					tk2dUIAudioManager.Instance.Play(_starsRevealSfx);
				}
			}
			
			// Waits for a full press and release of OK. Clicks are still ignored because of
			// _disableOkBtn, so this press only moves the panel on to the rewards.
			while ( !_okBtn.IsPressed )
			{
				yield return null;
			}
			
			while ( _okBtn.IsPressed )
			{
				yield return null;
			}
		}
		else
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		_statisticsGroupGO.SetActive(false);
		_rewardsGroupGO.SetActive(true);
		
		// The gem and coin counters run in parallel, 0.5 seconds apart. Neither is waited on, but
		// the exp animation is.
		if ( CoreGameManager.Earnings.GemsEarned > 0 )
		{
			StartCoroutine(AnimateTextmeshToValueCoroutine(_gemsTextmesh, CoreGameManager.Earnings.GemsEarned, 1f));
			
			yield return new WaitForSeconds(0.5f);
		}
		
		if ( CoreGameManager.Earnings.CoinsEarned > 0 )
		{
			StartCoroutine(AnimateTextmeshToValueCoroutine(_coinsTextmesh, CoreGameManager.Earnings.CoinsEarned, 1f));	
			
			yield return new WaitForSeconds(0.5f);
		}
		
		if ( CoreGameManager.Earnings.PlayerExpEarned > 0 )
		{
			yield return StartCoroutine(ExpAnimationCoroutine());
		}
		
		for ( int i = 0; i < CoreGameManager.Earnings.CapturedUnits.Count; ++i )
		{
			// From the ninth unit on, each new row of four first scrolls the container up by one
			// 180-unit row. For example, at i = 8, 12 and 16.
			if ( i >= 8 && i % 4 == 0 )
			{
				yield return new WaitForSeconds(0.5f);
				Go.to(_capturedUnitsScrollTransform, 0.5f, new TweenConfig().localPosition(new Vector3(0, 180, 0), true).setEaseType(EaseType.QuintOut));
			}
			
			UserUnitData userUnitData = CoreGameManager.Earnings.CapturedUnits[i];
			UnitData gameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
			
			UIStageClearPanelUnitIcon icon = Instantiate(_unitIconTemplate) as UIStageClearPanelUnitIcon;
			
			// Same four-column grid as the defeat layout, but rows go downward. For example, i = 5
			// gives (-5)/4 = -1, which is (-90, -260).
			Vector3 pos = new Vector3(i % 4 * 180 - 270, -i / 4 * 180 - 80, -1);
			
			icon.transform.parent = _unitIconTemplate.transform.parent;
			icon.transform.localPosition = pos;
			
			icon.Disk.SetSprite("discSmall" + GameGlobals.UnitRarityToDiskSpriteNumber(gameUnitData.Rarity));
			
			tk2dSpriteCollectionData spriteCol = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
			icon.Icon.SetSprite(spriteCol, userUnitData.UnitNum.ToString());
			
			// Every captured unit adds to the lifetime owned count. Only units not recorded before
			// count as new.
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
			
			bool isNewUnit = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(userUnitData.UnitNum);
			
			// Each icon finishes its reveal before the next one is created.
			yield return StartCoroutine(AnimateIconCoroutine(icon, isNewUnit));
			
			// A new unit opens its description panel, and the sequence waits until that panel is
			// closed. The share button is offered only to players who went through the demo game.
			if ( isNewUnit )
			{
				yield return new WaitForSeconds(0.5f);
				
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = userUnitData;
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(-700f);
				
				if (SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughDemoGame)
				{
					SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.ShowShareBtn = true;
				}
				
				while ( SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing )
				{
					yield return null;
				}
				
				yield return new WaitForSeconds(0.5f);
			}
		}
		
		// Undoes any speed-up from a background tap before the player can leave.
		Time.timeScale = 1f;
		
		yield return null;//allow btn to react to touch
		_disableOkBtn = false;
	}
	
	/// <summary>
	/// Loops in rounds of 3 to 5 bursts, since the int Random.Range excludes its maximum. Each
	/// burst is placed at random within x ±400 and y ±550, 0.5 to 0.7 seconds apart, with a 1 to
	/// 1.5 second pause between rounds. The stop flag is checked before each burst.
	/// </summary>
	private IEnumerator FireworksCoroutine()
	{
		Vector3 pos = _fireworksParticleSystem.transform.localPosition;
		
		int audioClipCurIdx = 0;
		while ( !_stopFireworks )
		{
			int bursts = UnityEngine.Random.Range(3, 6);
			
			for ( int i = 0; i < bursts && !_stopFireworks; ++i )
			{
				pos.x = UnityEngine.Random.Range(-400f, 400f);
				pos.y = UnityEngine.Random.Range(-550f, 550f);
				_fireworksParticleSystem.transform.localPosition = pos;
				
				_fireworksParticleSystem.Play();
				
				// Steps through the firework sounds in order and wraps back to the first.
				if ( audioClipCurIdx >= _fireworkSfxs.Length )
				{
					audioClipCurIdx = 0;
				}
				
				tk2dUIAudioManager.Instance.Play(_fireworkSfxs[audioClipCurIdx]);
				audioClipCurIdx++;
				
				yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 0.7f));
			}
			
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 1.5f));
		}
	}
	
	/// <summary>
	/// Counts a text from 0 up to value.
	/// </summary>
	private IEnumerator AnimateTextmeshToValueCoroutine(TMPro.TextMeshPro textmesh, int value, float duration)
	{
		float t = 0;
		
		float val = 0;
		
		float lastTimePlayedExpUpSound = 0;
		while ( t < duration )
		{
			if ( Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length )
			{
				tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
				lastTimePlayedExpUpSound = Time.time;
			}
			
			t += Time.deltaTime;
			
			// Each frame moves val a fraction t / duration of the way still left. For example,
			// with value 100, duration 1 and 0.25-second frames: 25, 62.5, 90.6, then 100. The
			// loop's last pass has t / duration at or above 1, and Lerp clamps that to 1, so the
			// text always ends on exactly value.
			val = Mathf.Lerp(val, value, t / duration);
			
			textmesh.text = Mathf.RoundToInt(val).ToString();
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Reveals one captured-unit icon. The disk fades, scales and bounces in over 0.7 seconds,
	/// smoke plays, then the unit picture pops in. The final 0.3-second tweens are started but not
	/// waited on.
	/// </summary>
	private IEnumerator AnimateIconCoroutine(UIStageClearPanelUnitIcon icon, bool showNewText)
	{
		icon.gameObject.SetActive(true);
		
		icon.Icon.color = new Color(1f, 1f, 1f, 0f);
		icon.Icon.scale = Vector3.zero;
		icon.Disk.color = new Color(1f, 1f, 1f, 0f);
		icon.LowerTextMesh.gameObject.SetActive(false);
		
		icon.Disk.gameObject.SetActive(true);
		
		Go.to(icon.Disk, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
		Go.to(icon.Disk, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(Vector3.one)).setEaseType(EaseType.QuintOut));
		// Go.from with a relative offset starts the disk 40 units above its slot and bounces it
		// down into place.
		Go.from(icon.Disk.transform, 0.5f, new TweenConfig().localPosition(new Vector3(0, 40, 0), true).setEaseType(EaseType.BounceOut));
		
		yield return new WaitForSeconds(0.7f);
		
		icon.ParticleSmoke.Play();
		
		yield return new WaitForSeconds(0.1f);
		
		if ( showNewText )
		{
			icon.LowerTextMesh.gameObject.SetActive(true);
			
			Vector3 pos = icon.Disk.transform.position;
			// Moves the new-unit particles onto the icon but keeps their own depth, so they stay
			// layered the way the scene placed them.
			pos.z = _newUnitParticleSystem.transform.position.z;
			_newUnitParticleSystem.transform.position = pos;

			_newUnitParticleSystem.Play();

			tk2dUIAudioManager.Instance.Play(_captureNewUnitSfx);
		}
		
		icon.Icon.gameObject.SetActive(true);
		
		// The icon starts at zero scale and fully transparent, and grows to 1.5 times its size
		// while it fades in.
		Go.to(icon.Icon, 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1.5f, 1.5f, 1f))).setEaseType(EaseType.QuintIn));
		Go.to(icon.Icon, 0.3f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
	}
	
	/// <summary>
	/// Adds the earned exp into _curLvlExp bit by bit and updates the bar, the percentage and the
	/// counter. It handles level-ups as they happen.
	/// </summary>
	private IEnumerator ExpAnimationCoroutine()
	{
		float t = 0;
		float totalT = 1.5f;
		
		// Small gains of 10 exp or less animate in 0.5 seconds instead of 1.5.
		if ( CoreGameManager.Earnings.PlayerExpEarned <= 10 )
		{
			totalT = 0.5f;
		}
		
		// At the level cap the duration is 0. The first pass then gets t / 0, which is positive
		// infinity, and Lerp clamps it, so the whole gain shows in one frame.
		if ( _curLvl >= GameGlobals.MaxUserLevel )
		{
			totalT = 0;
		}
		
		_playerLvlTextmesh.text = "LV " + _curLvl;
		
		float lerpedValue = 0;
		float prevLerpedValue = 0;
		float lastTimePlayedExpUpSound = 0;
		while ( t <= totalT )
		{
			t += Time.deltaTime;
			
			lerpedValue = Mathf.Lerp(0f, CoreGameManager.Earnings.PlayerExpEarned, t / totalT);
			
			// Only the growth since the last frame is added. _curLvlExp therefore keeps the
			// carry-over after a level-up subtracts from it.
			_curLvlExp += lerpedValue - prevLerpedValue;
			prevLerpedValue = lerpedValue;
			
			if ( _curLvl < GameGlobals.MaxUserLevel )
			{
				var progressBarPercent = _curLvlExp / _expToLvl;
				_playerExpProgressBar.Value = progressBarPercent;
				// The bar can pass 1 for a frame before the level-up below resets it, so only the
				// percentage text is clamped.
				_playerExpPercentTextmesh.text = Mathf.Clamp01(progressBarPercent).ToString("0.00%");
			}
			else
			{
				_playerExpProgressBar.Value = 1f;
				_playerExpPercentTextmesh.text = "MAX";
			}
			
			_expGainedTextmesh.text = lerpedValue.ToString("n0");
			
			if ( CoreGameManager.Earnings.PlayerExpEarned > 0 && Time.time - lastTimePlayedExpUpSound > _expIncreaseSfx.length )
			{
				tk2dUIAudioManager.Instance.Play(_expIncreaseSfx);
				lastTimePlayedExpUpSound = Time.time;
			}
			
			//If level up
			if ( _expToLvl <= _curLvlExp && _curLvl < GameGlobals.MaxUserLevel )
			{
				// At most one level-up is handled per frame. For example, 90 of 100 exp plus 30
				// earned goes up one level and carries 20 into the new level, which has a new
				// requirement.
				_curLvl++;
				
				_curLvlExp -= _expToLvl;
				_expToLvl = UserProgress.ExpRequiredToReachNextLevel(_curLvl);
				
				_playerLvlTextmesh.text = "LV " + _curLvl;
				
				System.Text.StringBuilder sb = new System.Text.StringBuilder(128);
				sb.Append("You are now level " + _curLvl + "!");
				
				sb.Append("\n\nStamina is refreshed!");
		
				int costGain = UserData.CalculateTeamCost(_curLvl) - UserData.CalculateTeamCost(_curLvl -1);
				if ( costGain > 0 )
				{
					sb.Append("\nTeam cost +" + costGain + "!");
				}
				
				int staminaGain = UserCurrencies.GetMaxStaminaAtLvl(_curLvl) - SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina;
				if ( staminaGain > 0 )
				{
					sb.Append("\nStamina +" + staminaGain + "!");
				}
				
				// A background tap may have doubled the time scale. The level-up dialog runs at
				// normal speed, and the sequence stays at normal speed afterwards.
				Time.timeScale = 1;// allow btn to clicked, also trigger move?
				
				SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.NewLevel = _curLvl;
				SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.AnimateIn();
				
				// The exp animation stops until the level-up dialog closes, then waits 0.5 seconds
				// before it continues counting.
				while ( SolvaraMonoSingletonPanel<UserLevelUpDialogPanel>.Instance.IsShowing )
				{
					yield return null;
				}
				
				//Wait a while before continuing
				yield return new WaitForSeconds(0.5f);
			}
			
			yield return null;
		}
	}
}
