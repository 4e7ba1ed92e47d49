/*
 * Arena hub panel with header stats, hint popups, three tabs and a ticket-regeneration timer. The
 * first AnimateIn wires the hint popups for league, rating, tickets and valor, plus the tab
 * buttons and the shop button, and caches two tab-frame sprite ids. The panel needs the weekly
 * rewards list, the top rankings and the opponent list from ArenaService. Each missing list is
 * requested, and every callback runs HandleLoadIfReady again. Once all three exist,
 * HandleLoadIfReady shows the panel, starts StaminaTimerCoroutine, fills the header and selects
 * the Battlers tab. HandleSetTab hides the current tab before showing the requested one.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class ArenaPanel : NonStackablePanel<ArenaPanel>
{
    [SerializeField]
    tk2dUIItem _leagueSpriteUIItem;
    [SerializeField]
    tk2dSprite _leagueSprite;
    [SerializeField]
    tk2dUIItem _ratingUIItem;
    [SerializeField]
    TextMeshPro _ratingTextMesh;
    [SerializeField]
    tk2dUIItem _staminaUIItem;
    [SerializeField]
    TextMeshPro _staminaTextMesh;
    [SerializeField]
    TextMeshPro _staminaTimerTextMesh;
    [SerializeField]
    tk2dUIItem _valorUIItem;
    [SerializeField]
    TextMeshPro _valorTextMesh;

    [SerializeField]
    tk2dUIItem _battlersBtn;
    [SerializeField]
    tk2dSlicedSprite _battlersBtnFrame;
    [SerializeField]
    tk2dUIItem _rankingsBtn;
    [SerializeField]
    tk2dSlicedSprite _rankingsBtnFrame;
    [SerializeField]
    tk2dUIItem _weeklyRewardsBtn;
    [SerializeField]
    tk2dSlicedSprite _weeklyRewardsBtnFrame;
    [SerializeField]
    tk2dUIItem _shopBtn;

    [SerializeField]
    BattlersTab _battlersTab;
    [SerializeField]
    RankingsTab _rankingsTab;
    [SerializeField]
    WeeklyRewardsTab _weeklyRewardsTab;
    [SerializeField]
    GameObject _hintGO;
    [SerializeField]
    TextMeshPro _hintTextMesh;

    /// <summary>
    /// Guards the one-time handler wiring; without it, each reopen would add another copy of every
    /// OnClick handler.
    /// </summary>
    bool _isInitialised = false;

    /// <summary>
    /// Starts as Tabs.Null, the enum's default, so the first HandleSetTab call hides and deselects
    /// all three tabs.
    /// </summary>
    Tabs _activeTab;
    /// <summary>
    /// Looked up once from the battlers frame and then applied to all three tab frames.
    /// </summary>
    int _selectedFrameId;
    int _nonSelectedFrameId;

    enum Tabs
    {
        Null,
        Battlers,
        Rankings,
        WeeklyRewards
    }


    /// <summary>
    /// Exposed so battler rows can stop their earnings flash once this tab is no longer active.
    /// </summary>
    public BattlersTab BattlersTab
    {
        get {
            return _battlersTab;
        }
    }


    public override void AnimateIn(float offset = 0.0f)
    {
        if (!_isInitialised) {
            _isInitialised = true;
            _backBtn.OnClick += () => { AnimateOut(true); };

            _leagueSpriteUIItem.OnClick += () => {
                // Indexes ArenaWeeklyRewardsList by MyLeague, so this relies on that list being
                // loaded.
                _hintTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList[SolvaraMonoSingleton<ArenaService>.Instance.MyLeague].Name; 
                // The mouse position is converted through the tk2d screen camera, and the hint
                // keeps its own z so its depth doesn't change.
                Vector3 touchPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
                _hintGO.transform.position = new Vector3(touchPosition.x, touchPosition.y, _hintGO.transform.position.z);
                _hintGO.SetActive(true);
                // Each click starts a coroutine that hides the hint on the next mouse press.
                StartCoroutine(SetInactiveOnClickCoroutine());
            };
            _ratingUIItem.OnClick += () => { 
                _hintTextMesh.text = "Arena Rating";
                Vector3 touchPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
                _hintGO.transform.position = new Vector3(touchPosition.x, touchPosition.y, _hintGO.transform.position.z);
                _hintGO.SetActive(true);
                StartCoroutine(SetInactiveOnClickCoroutine());
            };
            _staminaUIItem.OnClick += () => { 
                _hintTextMesh.text = "Arena Tickets";
                Vector3 touchPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
                _hintGO.transform.position = new Vector3(touchPosition.x, touchPosition.y, _hintGO.transform.position.z);
                _hintGO.SetActive(true);
                StartCoroutine(SetInactiveOnClickCoroutine());
            };
            _valorUIItem.OnClick += () => { 
                _hintTextMesh.text = "Valor Points";
                Vector3 touchPosition = tk2dCamera.Instance.ScreenCamera.ScreenToWorldPoint(Input.mousePosition);
                // The valor hint's x is capped at xMax minus 280 to keep it near the right edge;
                // for example, with xMax 640 a touch at x 500 places it at 360.
                _hintGO.transform.position = new Vector3(Mathf.Min(touchPosition.x, tk2dCamera.Instance.ScreenExtents.xMax - 280.0f), touchPosition.y, _hintGO.transform.position.z);
                _hintGO.SetActive(true);
                StartCoroutine(SetInactiveOnClickCoroutine());
            };
            _hintGO.SetActive(false);

            _battlersBtn.OnClick += () => {
                HandleSetTab(Tabs.Battlers);
            };
            _rankingsBtn.OnClick += () => {
                HandleSetTab(Tabs.Rankings);
            };
            _weeklyRewardsBtn.OnClick += () => {
                HandleSetTab(Tabs.WeeklyRewards);
            };
            _shopBtn.OnClick += () => {
                SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Valor);
            };

            _selectedFrameId = _battlersBtnFrame.GetSpriteIdByName("sliceSpriteArenaTabSelected");
            _nonSelectedFrameId = _battlersBtnFrame.GetSpriteIdByName("sliceSpriteArenaTabDeselect");
        }

        if (HandleLoadIfReady()) {
            base.AnimateIn(0f);
        } else {
            // Any list still missing is requested; callbacks may arrive in any order, and the
            // panel opens on whichever callback first finds all three present.
            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);

            if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList == null) {
                SolvaraMonoSingleton<ArenaService>.Instance.GetRankingRewards(() => { HandleLoadIfReady(); });
            }

            if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList == null) {
                SolvaraMonoSingleton<ArenaService>.Instance.GetArenaTopRankings((success) => { HandleLoadIfReady(); });
            }

            if (SolvaraMonoSingleton<ArenaService>.Instance.OpponentList == null) {
                SolvaraMonoSingleton<ArenaService>.Instance.GetArenaOpponents(false, () => { HandleLoadIfReady(); });
            }
        }
    }

    bool HandleLoadIfReady()
    {
        // All three lists must be non-null; any one missing keeps the panel closed.
        if (SolvaraMonoSingleton<ArenaService>.Instance.ArenaRankingTopList != null 
            && SolvaraMonoSingleton<ArenaService>.Instance.ArenaWeeklyRewardsList != null 
            && SolvaraMonoSingleton<ArenaService>.Instance.OpponentList != null) {

            SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
            base.AnimateIn(0.0f);

            // A new timer coroutine starts on each successful load; its loop ends once the panel
            // is no longer showing.
            StartCoroutine(StaminaTimerCoroutine());

            _ratingTextMesh.text = SolvaraMonoSingleton<ArenaService>.Instance.MyRating.ToString();
            _valorTextMesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.ValorPoints.ToString();
            _leagueSprite.SetSprite("iconLeague" + SolvaraMonoSingleton<ArenaService>.Instance.MyLeague);

            // Selecting Battlers here also calls its Initialise.
            HandleSetTab(Tabs.Battlers);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Works in two phases: the first switch deselects whatever _activeTab was, and the second
    /// activates the new tab and calls its Initialise.
    /// </summary>
    void HandleSetTab(Tabs tab)
    {
        switch (_activeTab) {
            case Tabs.Battlers:
                _battlersBtnFrame.SetSprite(_nonSelectedFrameId);
                _battlersTab.gameObject.SetActive(false);
                break;
            case Tabs.Rankings:
                _rankingsBtnFrame.SetSprite(_nonSelectedFrameId);
                _rankingsTab.gameObject.SetActive(false);
                break;
            case Tabs.WeeklyRewards:
                _weeklyRewardsBtnFrame.SetSprite(_nonSelectedFrameId);
                _weeklyRewardsTab.gameObject.SetActive(false);
                break;
            // The Null case covers the first call, when no single tab is known to be visible, so
            // all three are reset.
            case Tabs.Null:
                _battlersBtnFrame.SetSprite(_nonSelectedFrameId);
                _battlersTab.gameObject.SetActive(false);
                _rankingsBtnFrame.SetSprite(_nonSelectedFrameId);
                _rankingsTab.gameObject.SetActive(false);
                _weeklyRewardsBtnFrame.SetSprite(_nonSelectedFrameId);
                _weeklyRewardsTab.gameObject.SetActive(false);
                break;
        }

        _activeTab = tab;

        switch (_activeTab) {
            case Tabs.Battlers:
                _battlersBtnFrame.SetSprite(_selectedFrameId);
                _battlersTab.gameObject.SetActive(true);
                _battlersTab.Initialise();
                break;
            case Tabs.Rankings:
                // Rankings fetches the top rankings again every time it is selected; its frame and
                // tab are activated only in the callback, which ignores the success flag.
                SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);
                SolvaraMonoSingleton<ArenaService>.Instance.GetArenaTopRankings((success) => {
                    _rankingsBtnFrame.SetSprite(_selectedFrameId);
                    _rankingsTab.gameObject.SetActive(true);
                    _rankingsTab.Initialise();
                    SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
                });
                break;
            case Tabs.WeeklyRewards:
                _weeklyRewardsBtnFrame.SetSprite(_selectedFrameId);
                _weeklyRewardsTab.gameObject.SetActive(true);
                _weeklyRewardsTab.Initialise();
                break;
        }
    }

    /// <summary>
    /// Regenerates arena tickets locally from server timestamps while the panel shows, updating the
    /// countdown, the count text and the "full" local notification. For example, with an interval
    /// of 1800, last refresh 1000 and now 2000, 800 seconds remain and the text reads "(13:20)".
    /// With now 5000, 4000 seconds have passed, giving 2 tickets, and the refresh time moves to
    /// 1000 + 3600 = 4600, keeping 400 seconds of progress. If the gain would reach the cap,
    /// tickets are set to the cap and the refresh time to now.
    /// </summary>
    private IEnumerator StaminaTimerCoroutine()
    {
        // Starts at -1 so the first pass always writes the count text and sets up the
        // notification.
        int displayedTixValue = -1;
        var userData = SolvaraMonoSingleton<PersistentDataController>.Instance.User;
        int currArenaTix = userData.Currencies.ArenaTickets;
        int lastArenaTixRegen = userData.Currencies.LastArenaTicketsRefresh;
        int curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
        int timeToNextTixGain = GameGlobals.ArenaStaminaGainInterval - (curTime - lastArenaTixRegen);

        while (IsShowing) {
            currArenaTix = userData.Currencies.ArenaTickets;
            if (currArenaTix < GameGlobals.ArenaStaminaCap) {
                lastArenaTixRegen = userData.Currencies.LastArenaTicketsRefresh;
                curTime = SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp;
                timeToNextTixGain = GameGlobals.ArenaStaminaGainInterval - (curTime - lastArenaTixRegen);
                if (timeToNextTixGain >= 0) {
                    int min = timeToNextTixGain / 60;
                    int secs = timeToNextTixGain % 60;
                    _staminaTimerTextMesh.text = "(" + min.ToString() + ":" + secs.ToString("00") + ")";
                } else {
                    int timePassedLastTixRegen = curTime - lastArenaTixRegen;
                    int tixGained = timePassedLastTixRegen / GameGlobals.ArenaStaminaGainInterval;
                    if (tixGained + currArenaTix >= GameGlobals.ArenaStaminaCap) {
                        userData.Currencies.ArenaTickets = GameGlobals.ArenaStaminaCap;
                        currArenaTix = GameGlobals.ArenaStaminaCap;
                        userData.Currencies.LastArenaTicketsRefresh = curTime;
                        lastArenaTixRegen = curTime;
                        if (Debug.isDebugBuild) {
                            Debug.Log("Regen arena tickets to full");
                        }
                    } else {
                        int newTimeOfLastTixRegen = tixGained * GameGlobals.ArenaStaminaGainInterval + lastArenaTixRegen;
                        userData.Currencies.LastArenaTicketsRefresh = newTimeOfLastTixRegen;
                        lastArenaTixRegen = newTimeOfLastTixRegen;
                        userData.Currencies.ArenaTickets += tixGained;
                        currArenaTix = userData.Currencies.ArenaTickets;
                    }
                }
            } else {
                // At or above the cap the timer shows a full interval; for example, 1800 seconds
                // gives "(30:00)".
                _staminaTimerTextMesh.text = "(" + GameGlobals.ArenaStaminaGainInterval / 60 + ":00)";
            }

            // The count text and notification are touched only when the ticket count changes, not
            // every half-second.
            if (displayedTixValue != currArenaTix) {
                displayedTixValue = currArenaTix;
                _staminaTextMesh.text = userData.Currencies.ArenaTickets + "/" + GameGlobals.ArenaStaminaCap;

                if (currArenaTix >= GameGlobals.ArenaStaminaCap) {
                    SolvaraLocalNotification.EmptyArenaLivesFullLocalNotification();
                } else {
                    // Time until full is the interval times the missing tickets, minus time
                    // already elapsed; for example, interval 1800, cap 5, 3 tickets and 400
                    // elapsed give 3600 - 400 = 3200 seconds.
                    int fullLifeTimeInSecs = GameGlobals.ArenaStaminaGainInterval * (GameGlobals.ArenaStaminaCap - currArenaTix);
                    fullLifeTimeInSecs -= SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp - lastArenaTixRegen;
                    SolvaraLocalNotification.QueueArenaLivesFullLocalNotification(fullLifeTimeInSecs);
                }
            }

            // Polls every half-second so the countdown text stays current.
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Waits frame by frame until the left mouse button is down or the panel stops showing, then
    /// hides the hint; several clicks can leave several of these waiting at once.
    /// </summary>
    private IEnumerator SetInactiveOnClickCoroutine()
    {
        while (!Input.GetMouseButton(0) && _isShowing) {
            yield return null;
        }
        _hintGO.SetActive(false);
    }
}
