/*
 * Drives a two-pane stage selection screen, where a chapter list and a stage list sit side by side
 * under one transform that slides between them. AnimateIn wires the buttons and scroll callbacks
 * once. For event worlds it then filters and shows chapters, and for other worlds it reads the
 * cleared difficulty of SelectedChapter and shows that chapter's stages. Filtering fills
 * _chaptersToDisplay or _stagesToDisplay and sets the scroller's content length, after which
 * RefreshContent calls back once per row to bind data. Stage buttons hand the chosen world,
 * chapter and stage to PreBattlePanel, and DialogPanel handlers attached for a prompt detach
 * themselves when that prompt is answered.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class AdventurePanel : NonStackablePanel<AdventurePanel> {	
	[SerializeField]
	private TMPro.TextMeshPro _titleTextMesh;
	[SerializeField]
	private Transform _selectionStateTransform;	
	[SerializeField]
	private tk2dUIQuickScrollableArea _chapterQuickScroll;
	[SerializeField]
	private tk2dUIQuickScrollableArea _stageQuickScroll;
	[SerializeField]
	private tk2dUIItem _modeBtn;
	[SerializeField]
	private TMPro.TextMeshPro _modeText;
	[SerializeField]
	private tk2dSlicedSprite _modeBtnFrame;
	
	/// <summary>
	/// Guards the one-time wiring in AnimateIn, so that opening the panel again does not stack
	/// duplicate click and scroll handlers.
	/// </summary>
	private bool _isInitialised = false;
	private SelectionStateEnum _selectionState;
	/// <summary>
	/// SelectedWorld must be set before AnimateIn, which reads its Type. For non-event worlds
	/// SelectedChapter must also be set, because FilterStagesToDisplay reads its stage arrays.
	/// </summary>
	public WorldData SelectedWorld { get; set; }	
	public ChapterData SelectedChapter { get; set; }	
	public StageData SelectedStage { get; private set; }		
	private List<StageData> _stagesToDisplay = new List<StageData>();
	private List<ChapterData> _chaptersToDisplay = new List<ChapterData>();		
	public tk2dUIQuickScrollableArea ChapterQuickScroll { get { return _chapterQuickScroll; } }
	public tk2dUIQuickScrollableArea StageQuickScroll { get { return _stageQuickScroll; } }
	public SelectionStateEnum SelectionState { get { return _selectionState; } }
	
	/// <summary>
	/// Indexed by difficulty level and parallel to _difficultyModeText: 0 is normal, 1 is hard and
	/// 2 is insane.
	/// </summary>
	private static string[] _difficultyModeFrames = { 
		"buttonBottomBarGreen",  
		"buttonBottomBarRed", 
		"buttonBottomBarBlue" };
		
	private static string[] _difficultyModeText = { "NORMAL", "HARD", "INSANE" };
	/// <summary>
	/// _highestDifficulty is the number of consecutive difficulties cleared from level 0, and
	/// _selectedDifficulty cycles from 0 up to it.
	/// </summary>
	private int _highestDifficulty = 0;
	private int _selectedDifficulty = 0;
	public int SelectedDifficulty { get { return _selectedDifficulty; } }
	
	/// <summary>
	/// When the app resumes from pause, the visible chapter list is rebuilt so its timing labels
	/// are recomputed.
	/// </summary>
	void OnApplicationPause(bool pause) {	
		if (!pause && _selectionState == SelectionStateEnum.Chapter && IsShowing) {
			_chapterQuickScroll.RefreshContent(true);
		}
	}
	
	public override void AnimateIn(float offset = 0.0f) {
		// The offset argument is ignored, and the base animation always starts at 0.
		base.AnimateIn(0.0f);
		
		if (!_isInitialised) {
			_isInitialised = true;						
			
			_backBtn.OnClick += HandleBackBtnOnClick;
			_modeBtn.OnClick += HandleDifficultyModeOnClick;
			_chapterQuickScroll.Initialise();
			_stageQuickScroll.Initialise();			
		
			// Attach delegates
			for (int i = 0; i < _chapterQuickScroll.ScrollListItemInstances.Length; i++) {
				AdventurePanelChapterScrollItem scrollItem = (AdventurePanelChapterScrollItem)_chapterQuickScroll.ScrollListItemInstances[i];
				scrollItem.Btn.OnClick += () => { HandleChapterScrollItemOnClick(scrollItem); };
				
			}
			for (int i = 0; i < _stageQuickScroll.ScrollListItemInstances.Length; i++) {
				AdventurePanelStageScrollItem scrollItem = (AdventurePanelStageScrollItem)_stageQuickScroll.ScrollListItemInstances[i];
				scrollItem.StartSPBtn.OnClick += () => { HandleScollItemStartSPBtnOnClick(scrollItem); };
				scrollItem.StartCoOpBtn.OnClick += () => { HandleStageCoOpBtnOnClick(scrollItem); };				
			}
			// On screens taller than 1.75 times their width, both lists show 240 more units of
			// content; for example 2340 by 1080 gives a ratio of 2.17.
			if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f) {
				_chapterQuickScroll.ScrollableArea.VisibleAreaLength += 240.0f;
				_stageQuickScroll.ScrollableArea.VisibleAreaLength += 240.0f;
			}
			_chapterQuickScroll.OnUpdateScrollItem += HandleOnUpdateChapterScrollItem;
			_stageQuickScroll.OnUpdateScrollItem += HandleOnUpdateStageScrollItem;
		}
		
		// Event worlds open on the chapter pane with no difficulty button. Other worlds go
		// straight to the stages of the preset chapter.
		if (SelectedWorld.Type == WorldTypeEnum.Event) {
			_titleTextMesh.text = "EVENTS";
			_modeBtn.gameObject.SetActive(false);		
			FilterChaptersToDisplay();				
			UpdateSelectionStateScroller(SelectionStateEnum.Chapter, true);
			_chapterQuickScroll.RefreshContent(true);
		} else {
			_titleTextMesh.text = "ADVENTURE";
			SetupDifficulty();	
			FilterStagesToDisplay();				
			UpdateSelectionStateScroller(SelectionStateEnum.Stage, true);
			// The scroll is set to 1.0 before the refresh, so rows are bound at that end of the
			// list without raising scroll events.
			_stageQuickScroll.ScrollableArea.SetScrollPercentWithoutEvent(1.0f);
			_stageQuickScroll.RefreshContent(true);
		}
	}
		
	
	private void HandleDifficultyModeOnClick() {
		// Until normal mode is cleared, the button only explains the lock and leaves the selection
		// unchanged.
		if (_highestDifficulty == 0) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Hard Mode", "Hard mode will only be unlocked when you clear this area in Normal mode", "Ok", null, true, false);
			return;
		}
		// Cycles through the unlocked levels and wraps. With _highestDifficulty at 2, a click at 2
		// gives 3, which exceeds 2 and resets to 0.
		_selectedDifficulty++;
		if (_selectedDifficulty>_highestDifficulty) {
			_selectedDifficulty = 0;
		}
		UpdateDifficultyBtnDisplay(_selectedDifficulty);
		
		FilterStagesToDisplay();
		UpdateSelectionStateScroller(SelectionStateEnum.Stage, true);
		_stageQuickScroll.ScrollableArea.SetScrollPercentWithoutEvent(1.0f);
		_stageQuickScroll.RefreshContent(true);
	}
	private void UpdateDifficultyBtnDisplay(int difficultyLvl) {		
		_modeText.text = _difficultyModeText[difficultyLvl].ToString();
		_modeBtnFrame.SetSprite(_difficultyModeFrames[difficultyLvl]);
	}
	private void SetupDifficulty() {
		_selectedDifficulty = 0;
		_highestDifficulty = 0;
		// Counts consecutive cleared levels from 0 and stops at the first one not cleared.
		// Clearing 0 and 1 but not 2 leaves 2, so the panel opens on the highest unlocked level.
		// When a chapter has no DifficultyLvls, the button is hidden and the difficulty stays at
		// 0.
		if (SelectedChapter != null && SelectedChapter.DifficultyLvls > 0) {
			_modeBtn.gameObject.SetActive(true);
			while (StageDataUtility.IsChapterCleared(SelectedChapter,_highestDifficulty)) {
				_highestDifficulty++;
			}
			_selectedDifficulty = _highestDifficulty;
			UpdateDifficultyBtnDisplay(_selectedDifficulty);
		} else {
			_modeBtn.gameObject.SetActive(false);
		}
	}
	private void FilterStagesToDisplay() {
		_stagesToDisplay.Clear();
		StageData[] data = SelectedChapter.Stages;
		// Level 0 uses Stages, while levels 1, 2 and 3 swap in StagesD2, StagesD3 and StagesD4.
		// Any other level keeps Stages.
		if (_selectedDifficulty == 1) {
			data = SelectedChapter.StagesD2;
		}
		if (_selectedDifficulty == 2) {
			data = SelectedChapter.StagesD3;
		}
		if (_selectedDifficulty == 3) {
			data = SelectedChapter.StagesD4;
		}
		for (int i = 0; i < data.Length; i++) {
			StageData stageData = data[i];
			
			// Only stages whose prerequisites are met at the selected difficulty are listed.
			if (stageData.HasPreReqForStage(_selectedDifficulty)) {
				_stagesToDisplay.Add(stageData);				
			}
		}
		
		// Orders stages by Id length first, then by the integer after the second dash. For
		// example, "1-2-9" sorts before "1-2-10" by length, and "1-2-3" sorts before "1-2-7" by
		// number. If an Id has fewer than three parts, or that part is not a number, the pair
		// counts as equal.
		_stagesToDisplay.Sort(
			delegate(StageData x, StageData y) {
				int i = x.Id.Length;
				int ordering = i.CompareTo(y.Id.Length);   
				if (ordering != 0) {             
					return ordering; 
				}
				string[] xIdSplit;
				string[] yIdSplit;
				try {
					xIdSplit = x.Id.Split('-');
					yIdSplit = y.Id.Split('-');
					return int.Parse(xIdSplit[2]).CompareTo(int.Parse(yIdSplit[2]));
				} catch {
					return 0;
				}				
			}		
		);
		
		// The scroller must learn the new count before RefreshContent, which asks for one row per
		// index.
		_stageQuickScroll.SetContentLength(_stagesToDisplay.Count);		
	}
	private void FilterChaptersToDisplay() {
		_chaptersToDisplay.Clear();
		for (int i = 0; i < SelectedWorld.Chapters.Length; i++) {
			ChapterData chapterData = SelectedWorld.Chapters[i];
			
			// A chapter is skipped if it has no stages, or if the requirements of its first stage
			// are not cleared at level 0.
			if (chapterData.Stages.Length <= 0 || !StageDataUtility.IsRequirementCleared(chapterData.Stages[0].Requirements, 0)) {
				continue;
			} 
			// Chapters flagged HideIfClosed drop out once their cycle has ended. Other ended
			// chapters stay in the list and show as closed.
			if (chapterData.HideIfClosed) {
				if (StageDataUtility.IsChapterCycleEnded(chapterData)) {
					continue;
				}
			}
			_chaptersToDisplay.Add(chapterData);				
		}		
		
		// Chapters with higher SortPriority come first. Ties go to the chapter whose next
		// activation is soonest.
		_chaptersToDisplay.Sort(
			delegate(ChapterData x, ChapterData y) {
				int ordering = y.SortPriority.CompareTo(x.SortPriority);   
				if (ordering != 0) {             
					return ordering; 
				}
				return x.GetNextActivateTime().CompareTo(y.GetNextActivateTime()); 
			}		
		);
		
		_chapterQuickScroll.SetContentLength(_chaptersToDisplay.Count);		
	}
	
	private void HandleOnUpdateChapterScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {
		ChapterData chapterData = null;
		// Rows past the end of the filtered list deactivate their item instead of binding data.
		if (rowIdx < _chaptersToDisplay.Count) {
	   		chapterData = _chaptersToDisplay[rowIdx];
		}
		if (chapterData != null) {
	   		AdventurePanelChapterScrollItem chapterItem = (AdventurePanelChapterScrollItem)scrollItem;        	
			chapterItem.gameObject.SetActive(true);
			chapterItem.SetUI(SelectedWorld, chapterData);	        	        	
	   	} else {
	       	scrollItem.gameObject.SetActive(false);
	   	}
	}
	private void HandleOnUpdateStageScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem) {		
		if (rowIdx < _stagesToDisplay.Count) {			
	   		AdventurePanelStageScrollItem stageItem = (AdventurePanelStageScrollItem)scrollItem;        	
			stageItem.gameObject.SetActive(true);
			stageItem.SetUI(_stagesToDisplay[rowIdx], SelectedChapter, _selectedDifficulty);	        	        	
	   	} else {
	       	scrollItem.gameObject.SetActive(false);
	   	}
	}
	
	
	private void HandleChapterScrollItemOnClick(AdventurePanelChapterScrollItem scrollItem) {						
		// The checks run in order: not yet open, then ended, then the limited-time window. Each of
		// the first two, and a finished time window, shows a dialog and returns before the stage
		// list is built.
		SelectedChapter = scrollItem.AssociatedChapterData;
		if (StageDataUtility.IsChapterCycleBeforeOpen(SelectedChapter)) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Closed", "This stage is not yet open...", "Ok", null, true, false);
			return;
		}
		if (StageDataUtility.IsChapterCycleEnded(SelectedChapter)) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
			// Ended daily or weekly chapters will reopen, so the player is told they are not yet
			// open rather than closed.
			if (SelectedChapter.CycleType == CycleTypeEnum.Daily || SelectedChapter.CycleType == CycleTypeEnum.Weekly) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Closed", "This stage is not yet open...", "Ok", null, true, false);
			} else {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Closed", "This stage is closed...", "Ok", null, true, false);
			}
			return;
		}
		if (SelectedChapter.IsLimitedTime) {
			bool isTimeStarted = false; 
			bool isTimeFinished =  false;
			int durationRemaining = 0;			
			StageDataUtility.ProcessTimeLimitedEvent(SelectedWorld, SelectedChapter, out isTimeStarted,  out isTimeFinished,  out durationRemaining);
			if (isTimeFinished) {
				if (SelectedChapter.LimitedDurationResetCost > 0 && SelectedChapter.CycleType == CycleTypeEnum.Daily || SelectedChapter.CycleType == CycleTypeEnum.Weekly) {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                	
					// LimitedDuration is divided by 60 and shown in whole minutes; for example
					// 5400 becomes "90 mins".
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Closed", "This stage is closed. Would you like to unlock it for " + (SelectedChapter.LimitedDuration / 60).ToString() + " mins using " + GameGlobals.UnlockChapterGem + " Gems?", "Ok", "Cancel", true, true);
					// Both handlers are attached for this prompt, and each one detaches both when
					// clicked, so later uses of the shared dialog do not fire them.
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleUnlockChapterUsingGemOkOnClick;
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleUnlockChapterUsingGemCancelOnClick;
				} else {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Closed", "This stage is closed...", "Ok", null, true, false);
				}
				return;
			} else if (!isTimeStarted) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Limited Time Event", "This is a limited time event. Once you start a game, the event will close after " + (SelectedChapter.LimitedDuration / 60).ToString() + " mins." , "Ok", null, true, false);
			}			
			
		}
		
		// Difficulty must be set up before filtering, because the stage array and the
		// prerequisites depend on it. The pane then slides to the stages with a tween instead of
		// jumping.
		SetupDifficulty();
		FilterStagesToDisplay();			
		_stageQuickScroll.ScrollableArea.SetScrollPercentWithoutEvent(1.0f);
		_stageQuickScroll.RefreshContent(true);	
		UpdateSelectionStateScroller(SelectionStateEnum.Stage);
		
	}
	private void HandleUnlockChapterUsingGemOkOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnlockChapterUsingGemOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnlockChapterUsingGemCancelOnClick;
		// If the player has too few gems, the reset is not requested and a purchase prompt is
		// offered instead.
		if (SelectedChapter.LimitedDurationResetCost > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, "You do not have sufficent gems. Would you like to buy some?", "Ok", "Cancel", true, true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleBuyGemOkOnClick;
			return;
		}
		
		// The callback's flag reports success. Only then is the confirmation shown and the chapter
		// list rebuilt with the new timing.
		SolvaraMonoSingleton<UserDataService>.Instance.ResetChapterLimitedDuration(SelectedWorld.Id, SelectedChapter.Id, (obj) => {
			if (obj) {			
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Duration reset!" , "Event duration has been reset!" , "Ok", null, true, false);	
				_chapterQuickScroll.RefreshContent(true);
			}
		});
		
	}
	private void HandleUnlockChapterUsingGemCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleUnlockChapterUsingGemOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleUnlockChapterUsingGemCancelOnClick;
	}
	private void HandleBuyGemOkOnClick() {
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0.0f);
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
	}
	private void HandleScollItemStartSPBtnOnClick(AdventurePanelStageScrollItem scrollItem) {		
		// Solo start is refused for co-op-only chapters, and also while the unit count exceeds
		// BoxSpace.
		if (SelectedChapter.ModeAllowed == MutiplayerModeType.MultiOnly) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Co Op Only", "This area can only be played in Co Op Mode. Team up with a friend and play together!", "Ok", null, true, false);
		} else {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Units.Count > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.BoxSpace) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
				// In this prompt, OK (labelled "Units") opens UnitsPanel, and Cancel (labelled
				// "Expand") opens ShopPanel.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Inventory full", "You have too many units. Please free your inventory or increase space.", "Units", "Expand", true, false);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleFreeBoxSpaceOkOnClick;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleFreeBoxSpaceCancelOnClick;
			} else {
				// Solo play goes through FriendListPanel to pick a friend before battle, with
				// PreBattlePanel primed in the SP team selection state.
				SelectedStage = scrollItem.AssociatedStageData;
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.PanelState = PreBattlePanel.State.SelectingSPTeam;
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData = this.SelectedWorld;
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData = this.SelectedChapter;
				SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData = SelectedStage;
				SolvaraMonoSingletonPanel<FriendListPanel>.Instance.Mode = FriendListPanel.DisplayTypeEnum.SelectFriendForBattle;
				SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn(0.0f);
			}
		}
	}
	private void HandleFreeBoxSpaceOkOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFreeBoxSpaceOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFreeBoxSpaceCancelOnClick;
		SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn(0.0f);
	}
	private void HandleFreeBoxSpaceCancelOnClick() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleFreeBoxSpaceOkOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleFreeBoxSpaceCancelOnClick;
		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0.0f);
	}
	private void HandleStageCoOpBtnOnClick(AdventurePanelStageScrollItem scrollItem) {
		if (SelectedChapter.ModeAllowed == MutiplayerModeType.SingleOnly) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);                
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Solo Only", "This area can only be played in Single Player. You have to enter this challenge yourself!\nBe prepared!", "Ok", null, true, false);
		} else {
			// Co-op skips friend selection and opens PreBattlePanel directly in the host team
			// selection state.
			SelectedStage = scrollItem.AssociatedStageData;
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.PanelState = PreBattlePanel.State.SelectingHostTeam;
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.WorldData = this.SelectedWorld;
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.ChapterData = this.SelectedChapter;
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.StageData = SelectedStage;
			SolvaraMonoSingletonPanel<PreBattlePanel>.Instance.AnimateIn(0.0f);
		}
	}
		
	private void HandleBackBtnOnClick() {
		// Back closes the panel from the chapter pane, and also from the stage pane of a non-event
		// world. Only an event world's stage pane returns to its chapter list.
		if (_selectionState == SelectionStateEnum.Chapter) {			
			AnimateOut(true);
		} else if (_selectionState == SelectionStateEnum.Stage) {
			if (SelectedWorld.Type == WorldTypeEnum.Event) {
				UpdateSelectionStateScroller(SelectionStateEnum.Chapter);
			} else {
				AnimateOut(true);
			}
		}		
	}	
	
	public enum SelectionStateEnum {
		Chapter = 0, Stage,
	}
	/// <summary>
	/// Chapter maps to x 0 and Stage to x -1000, so the transform slides its content one pane width
	/// left to show the stages.
	/// </summary>
	private void UpdateSelectionStateScroller(SelectionStateEnum selectionState, bool immediate = false) {
		_selectionState = selectionState;
		float newX = ((int)_selectionState) * -1000.0f;
		if (immediate) {
			_selectionStateTransform.localPosition = new Vector3(newX, _selectionStateTransform.localPosition.y, _selectionStateTransform.localPosition.z);
		} else {
			// A running slide is destroyed before a new one starts, so two tweens never drive the
			// same transform.
			if (_selectionStateTween != null && _selectionStateTween.state == TweenState.Running) {
				_selectionStateTween.destroy();
			}				
			_selectionStateTween = Go.to(_selectionStateTransform, 0.7f, new TweenConfig().localPosition(new Vector3(newX, _selectionStateTransform.localPosition.y, _selectionStateTransform.localPosition.z), false).setEaseType(EaseType.QuintOut));				
		}
	}
	
	
	private Tween _selectionStateTween;
	
}
