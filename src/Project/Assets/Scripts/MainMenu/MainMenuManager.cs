/*
 * Drives the main menu scene. Once persistent data is initialised, its start-up routine sets
 * normal time scale, plays the menu music and frees unused assets. It then either resets the data
 * services and reloads the preload scene, if two hours have passed since the last reset, or
 * refreshes friend and mail data that is over a minute old. It then fills a queue of pop-up
 * actions and runs them in order, waiting between them until no panel is displayed. Resuming from
 * a pause longer than five minutes triggers the same reset and reload. Escape closes the current
 * panel or chat, or else opens a quit dialog.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class MainMenuManager : SolvaraMonoSingleton<MainMenuManager> {
	/// <summary>
	/// Run by the last queued pop-up and then cleared, so a callback set before the scene loads
	/// fires after the other pop-ups.
	/// </summary>
	public static System.Action ACTION_ON_LOADSCENE;

	[SerializeField]
	private AudioClip _mainMenuBgm;

	/// <summary>
	/// Real time recorded when the app pauses; on resume it is compared with the current time to
	/// decide whether to reset.
	/// </summary>
	private float pauseTime;

	/// <summary>
	/// Filled by SetupPopUps and drained in order by RunPopUpsCoroutine.
	/// </summary>
	public Queue<System.Action> PopUpQueue = new Queue<System.Action>();
	
	public MainMenuManager () {
	}

	/// <summary>
	/// Static so it survives scene reloads; -1 means not yet set, and the first Start sets it.
	/// </summary>
	private static float _lastResetTime = -1f; 
	private IEnumerator Start () {
		// The services and user data read below depend on persistent data, so wait one frame at a
		// time until it is ready.
		while(!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) {
			yield return null;
		}

		Time.timeScale = 1;

		if (_lastResetTime < 0f) {
			_lastResetTime = Time.realtimeSinceStartup;		
		}

		if (tk2dUIAudioManager.Instance.BgmClip != _mainMenuBgm) {
			tk2dUIAudioManager.Instance.PlayBgm(_mainMenuBgm);
		}

		// Clean some unused thins
		Resources.UnloadUnusedAssets();
		System.GC.Collect();

		// 7200 seconds is two hours of real time; e.g. with the last reset at 0 s and now at 7300
		// s, the services reset and the preload scene loads. The pop-up setup after this branch
		// still runs.
		if (Time.realtimeSinceStartup - _lastResetTime > 7200f) {
			SolvaraMonoSingleton<GeneralService>.Instance.Reset();		
			SolvaraMonoSingleton<WorldDataService>.Instance.Reset();		
			SolvaraMonoSingleton<UnitDataService>.Instance.Reset();		
			SolvaraMonoSingleton<UserDataService>.Instance.Reset();	
			SolvaraMonoSingleton<ArenaService>.Instance.Reset();
			SolvaraMonoSingleton<ShopService>.Instance.Reset();	
			SolvaraMonoSingleton<IAPService>.Instance.Reset();	
			SolvaraMonoSingleton<DynamicAssetsManager>.Instance.Reset();	
			_lastResetTime = Time.realtimeSinceStartup;
			Application.LoadLevel("PreloadScene");
		}
		else {
			// Friends and mail are pulled again only if their last pull is more than 60 seconds
			// old.
			if (Time.realtimeSinceStartup - SolvaraMonoSingleton<UserDataService>.Instance.FriendDataLastPulledTimeSinceStartup > 60f) {
				SolvaraMonoSingleton<UserDataService>.Instance.UpdateFriendList(null);
			}

			if (Time.realtimeSinceStartup - SolvaraMonoSingleton<MailService>.Instance.PullTimeSinceStartup > 60f) {
				SolvaraMonoSingleton<MailService>.Instance.RequestMailData();
			}
		}

				// queue up popups
				SetupPopUps();
				StartCoroutine(RunPopUpsCoroutine());

		GA_Queue.ForceSubmit();
	}

	private IEnumerator OnApplicationPause (bool pause) {
		if (GameGlobals.ActivateAnalytics && !pause) GA.API.GenericInfo.SetSessionUUID(null);

		if (Debug.isDebugBuild && Time.realtimeSinceStartup < 10f) yield break; // sometimes this function is called by Unity when starting up.

		if (pause) {
			pauseTime = Time.realtimeSinceStartup;
			yield break;
		} else {
			while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised) yield return null;
			// A pause longer than 300 seconds forces the reset; e.g. paused at 1000 s and resumed
			// at 1400 s gives 400, which is over 300.
			if (Time.realtimeSinceStartup - pauseTime > 300f) {
				// do not reset if main menu tuto is running.
				if (   SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Reference != null
					&& SolvaraMonoSingletonPanel<MainMenuTutorialPanel>.Reference.IsShowing) {
					yield break;
				}

				SolvaraMonoSingleton<GeneralService>.Instance.Reset();
				SolvaraMonoSingleton<WorldDataService>.Instance.Reset();
				SolvaraMonoSingleton<UnitDataService>.Instance.Reset();
				SolvaraMonoSingleton<UserDataService>.Instance.Reset();
				SolvaraMonoSingleton<ArenaService>.Instance.Reset();
				SolvaraMonoSingleton<ShopService>.Instance.Reset();
				SolvaraMonoSingleton<IAPService>.Instance.Reset();
				
				_lastResetTime = Time.realtimeSinceStartup;
				Application.LoadLevel("PreloadScene");	
				yield break;
			}
		}
	}

	public void SetupPopUps() {
		// News shows only outside the Windows editor, at level 5 or above, and when the last view
		// and the server time fall on different days (integer division by 86400); e.g. 172800 and
		// 259199 both give day 2, so no news.
		if(WebViewPanel.ShowNews && Application.platform != RuntimePlatform.WindowsEditor 
			&&SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() >= 5 
			&& SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.NewsPanelLastViewTimestamp/86400 != SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime/86400){
			ContinuationManager.Add(0.5f, () => {
					SolvaraMonoSingletonPanel<WebViewPanel>.Instance.AnimateIn(0f);
			});
		}

		// The tutorial gift prompt runs only once the tutorial has a cleared timestamp.
		PopUpQueue.Enqueue(() => {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp > 0) {
				StartCoroutine(SolvaraMonoSingleton<MainMenuTopBar>.Instance.PackageItemPromptCoroutine(null));	// collect gift from tutorial.
			}
		});

		PopUpQueue.Enqueue(() => {
			// The calendar opens when the server day is later than the day of the last collection.
			if(Utility.UnixTimeToDay(SolvaraMonoSingleton<GeneralService>.Instance.TryGetServerTime) > Utility.UnixTimeToDay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.CalendarRecords.LastCalendarCollectionTimestamp)){
				SolvaraMonoSingletonPanel<CalendarPanel>.Instance.AnimateIn(0f);
			}
		});
	
		// run After all popUp is finished
		PopUpQueue.Enqueue(() => {
			if(ACTION_ON_LOADSCENE != null) {
				ACTION_ON_LOADSCENE();
				ACTION_ON_LOADSCENE = null;
			}
		});
	}

	private IEnumerator RunPopUpsCoroutine() {
		// Players still in the tutorial get no pop-ups, and the queue, including
		// ACTION_ON_LOADSCENE, is not run.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.TutorialClearedTimestamp <= 0)
			yield break;

		// Pop-ups are also skipped for players at level 6 or above who have neither seen the arena
		// tutorial nor attempted an arena stage.
		if (!SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.WentThroughArenaTutorial &&
		    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.ArenaStagesAttempted <= 0 &&
		    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl() >= 6)
			yield break;

		while (SolvaraMonoSingletonPanel<WebViewPanel>.Reference && SolvaraMonoSingletonPanel<WebViewPanel>.Reference.IsShowing)
			yield return null;

		// Wait until no non-stackable panel is current and the first stackable stack slot is
		// empty.
		while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0])
			yield return null;

		if (PopUpQueue.Count > 0) {
			tk2dUIManager.Instance.InputEnabled = false;
			// Input stays blocked for 1.5 seconds while the first pop-ups start.
			ContinuationManager.Add(1.5f, () => { tk2dUIManager.Instance.InputEnabled = true; });
		}

		// One entry is dequeued before the count is checked; Start calls SetupPopUps, which
		// enqueues three entries, before starting this coroutine.
		do {
			var popUp = PopUpQueue.Dequeue();
			if(popUp != null)
				popUp();

			while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel || StackablePanelStacks.Stacks[0])
				yield return null;

			// Leaves a half-second gap after each pop-up closes.
			yield return new WaitForSeconds(0.5f);
		} while (PopUpQueue.Count > 0);
	}

	private void Update(){
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Escape does nothing while a stackable panel is open.
			if (StackablePanelStacks.Stacks[0] != null) return; // don't check stackable panel
			if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null) {
				// The back button is clicked only if it exists and is active in the hierarchy.
				if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn && NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.gameObject.activeInHierarchy) {
					NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.BackBtn.SimulateClick();
				}
			} else if (SolvaraMonoSingleton<ChatInterface>.Instance.IsFullFrameShowing) {
				SolvaraMonoSingleton<ChatInterface>.Instance.CloseFullFrame();
			} else {

				// With no panel and no full chat frame open, Escape shows a quit dialog.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Quit?", "Do you wish to quit the game?", "Ok", "Cancel", true, false);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleQuitGameDialogOkBtnClick;
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleQuitGameDialogCancelBtnClick;
			}
		}
	}

	private void HandleQuitGameDialogOkBtnClick() {
		Application.Quit();
	}
	
	private void HandleQuitGameDialogCancelBtnClick() {
		// Removes both handlers that Update adds.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleQuitGameDialogOkBtnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleQuitGameDialogCancelBtnClick;
	}	
}
