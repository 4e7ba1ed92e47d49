/*
 * Shows the user's teams as horizontal pages beside an opponent preview, then starts a stage,
 * co-op host or arena battle with the team on screen. AnimateIn builds the pages once, moves to
 * the active team, fills the preview according to PanelState and starts a coroutine that eases the
 * scroll area toward _curTeamShown. The arrow buttons and touch drags only change _curTeamShown
 * and _scrollPercent, and the coroutine does the moving. Starting runs checks that open dialogs on
 * failure. A solo or arena start keeps the transition overlay from changing scene until its
 * completion callback has filled CoreGameManager.Setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PreBattlePanel : NonStackablePanel<PreBattlePanel>
{
    /// <summary>
    /// Decides which panel Back reopens, whether the stamina and requirement checks run, how the
    /// opponent preview is filled and which start path is taken.
    /// </summary>
    public enum State
    {
        SelectingSPTeam, SelectingHostTeam, SelectingArenaTeam
    };

    public State PanelState { get; set; }
    public WorldData WorldData { get; set; }
    public ChapterData ChapterData { get; set; }
    public StageData StageData { get; set; }
    public FriendData FriendToBring { get; set; }
    public bool IsFriendToBringStranger { get; set; }
    public ArenaOpponentData ArenaOpponent { get; set; }
    /// <summary>
    /// Returns the team currently on screen, which can differ from the user's active team until a
    /// battle is started.
    /// </summary>
    public UserUnitData[] UserTeam { get { return SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown); } }
    public Transform StartBtn { get { return _startBtn.transform; } }

    [SerializeField] private GameObject _opponentDetailGO;
    [SerializeField] private TeamPanelScrollItem _opponentDetailScrollItem;
    [SerializeField] private tk2dUIScrollableArea _scrollableArea;

    /// <summary>
    /// One page per team, indexed by team number, so the page index is also the value passed to
    /// GetTeam.
    /// </summary>
    private TeamPanelScrollItem[] _scrollItems = new TeamPanelScrollItem[GameGlobals.NumTeamsTotal];
    private bool _initialised;
    /// <summary>
    /// Index of the team page shown or being scrolled to, kept within 0 to NumTeamsTotal - 1.
    /// </summary>
    private int _curTeamShown;
    /// <summary>
    /// Target scroll fraction for _curTeamShown, which the coroutine eases the scroll area toward.
    /// </summary>
    private float _scrollPercent;

    [SerializeField] private TeamPanelScrollItem _scrollItemTemplate;
    /// <summary>
    /// Horizontal distance between team pages, and also the visible width of the scroll area.
    /// </summary>
    public int XSpacing;
    [SerializeField] private tk2dUIItem _leftBtn;
    [SerializeField] private tk2dUIItem _rightBtn;
    [SerializeField] private tk2dUIItem _startBtn;
    [SerializeField] private TMPro.TextMeshPro _startBtnTextMesh;
    [SerializeField] private AudioClip _startBattleSfx;

    public override void AnimateIn (float offset = 0f)
    {
        base.AnimateIn(offset);

        // Event hooks and page clones are made only on the first show, so showing the panel again
        // adds no duplicate handlers or pages.
        if (!_initialised)
        {
            _initialised = true;

            _backBtn.OnClick += () =>
            {
                if (PanelState == State.SelectingHostTeam)
                {
                    SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
                }
                else if (PanelState == State.SelectingSPTeam)
                {
                    SolvaraMonoSingletonPanel<FriendListPanel>.Instance.AnimateIn();
                }
                else if (PanelState == State.SelectingArenaTeam)
                {
                    SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
                }
            };
            _startBtn.OnClick += HandleStartBattleOnClick;
            _leftBtn.OnDown += OnLeftBtnClick;
            _rightBtn.OnDown += OnRightBtnClick;

            // The template itself serves as page 0, and the clones for pages 1 onward sit beside
            // it at multiples of XSpacing.
            _scrollItems[0] = _scrollItemTemplate;
            for (int i = 1; i < GameGlobals.NumTeamsTotal; i++)
            {
                var newGo = Instantiate(_scrollItemTemplate) as TeamPanelScrollItem;
                newGo.transform.parent = _scrollItemTemplate.transform.parent;
                newGo.transform.localPosition = new Vector3(i * XSpacing, _scrollItemTemplate.transform.localPosition.y, _scrollItemTemplate.transform.localPosition.z);

                _scrollItems[i] = newGo;
            }

            // Its a bit hackish but it works
            _scrollableArea.ContentLength = GameGlobals.NumTeamsTotal * XSpacing;
            // With the content set to NumTeamsTotal pages and the view to one page, a scroll
            // fraction of 0 to 1 steps through the pages.
            _scrollableArea.VisibleAreaLength = XSpacing;
        }

        // Each show starts on the active team. With five teams, active team 2 gives 2 / 4 = 0.5
        // and the area jumps there without firing scroll events.
        _curTeamShown = SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex;
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
        _scrollableArea.SetScrollPercentWithoutEvent(_scrollPercent);

        for (int i = 0; i < _scrollItems.Length; i++)
        {
            // A friend's leader adds one extra slot to every page, so pages show NumTeamSlots + 1
            // units and otherwise only NumTeamSlots.
            if (FriendToBring != null)
            {
                _scrollItems[i].FriendUnit = FriendToBring.LeaderUnit;
                _scrollItems[i].SetDisplayUnitCount(GameGlobals.NumTeamSlots + 1);
            }
            else
            {
                _scrollItems[i].FriendUnit = null;
                _scrollItems[i].SetDisplayUnitCount(GameGlobals.NumTeamSlots);
            }
            _scrollItems[i].SetDisplayTeam(i);
        }

        // Stage battles show the boss in icon 2 and up to four creeps around it, so UnitIcons
        // needs at least five entries.
        if (PanelState == State.SelectingHostTeam || PanelState == State.SelectingSPTeam)
        {
            _opponentDetailScrollItem.SetDisplayUnitCount(GameGlobals.NumTeamSlots + 1);
            _opponentDetailScrollItem.TeamTitleTextMesh.doNotTranslate = false;
            _opponentDetailScrollItem.TeamTitleTextMesh.text = "OPPONENT";

            // Any boss or creep with no positive id falls back to the "unknown" sprite from this
            // collection.
            var mysteryIconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);

            if (StageData.BossUnitId > 0)
            {
                var unitIconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(StageData.BossUnitId);
                _opponentDetailScrollItem.UnitIcons[2].IconSprite.SetSprite(unitIconSprite, StageData.BossUnitId.ToString());
            }
            else
            {
                _opponentDetailScrollItem.UnitIcons[2].IconSprite.SetSprite(mysteryIconSprite, "unknown");
            }
            if (StageData.BossLvl > 0)
            {
                _opponentDetailScrollItem.UnitIcons[2].LevelTextMesh.text = "Lv " + StageData.BossLvl;
            }
            else
            {
                _opponentDetailScrollItem.UnitIcons[2].LevelTextMesh.text = String.Empty;
            }

            // Creep entry i goes to icon writeIdx[i], so creeps 0 to 3 land in icons 0, 1, 3 and 4
            // and leave icon 2 to the boss. Missing or short arrays show the fallback.
            int[] writeIdx = {0, 1, 3, 4};
            for (int i = 0; i < writeIdx.Length; i++)
            {
                if (StageData.DisplayedCreepsId != null && StageData.DisplayedCreepsId.Length > i &&
                    StageData.DisplayedCreepsId[i] > 0)
                {
                    var unitIconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(StageData.DisplayedCreepsId[i]);
                    _opponentDetailScrollItem.UnitIcons[writeIdx[i]].IconSprite.SetSprite(unitIconSprite, StageData.DisplayedCreepsId[i].ToString());
                }
                else
                {
                    _opponentDetailScrollItem.UnitIcons[writeIdx[i]].IconSprite.SetSprite(mysteryIconSprite, "unknown");
                }
                if (StageData.DisplayedCreepsLvl != null && StageData.DisplayedCreepsLvl.Length > i &&
                    StageData.DisplayedCreepsLvl[i] > 0)
                {
                    _opponentDetailScrollItem.UnitIcons[writeIdx[i]].LevelTextMesh.text = "Lv " + StageData.DisplayedCreepsLvl[i];
                }
                else
                {
                    _opponentDetailScrollItem.UnitIcons[writeIdx[i]].LevelTextMesh.text = String.Empty;
                }
            }

            // The preview shows stage units rather than the user's units, so any user unit linked
            // to these icons by an earlier arena show is cleared.
            for (int i = 0; i < _opponentDetailScrollItem.UnitIcons.Length; i++)
            {
                _opponentDetailScrollItem.UnitIcons[i].AssociatedUserUnit = null;
            }
        }
        else if (PanelState == State.SelectingArenaTeam)
        {
            // Arena opponents have no extra slot, and their player-chosen name is shown
            // untranslated in a fixed font.
            _opponentDetailScrollItem.SetDisplayUnitCount(GameGlobals.NumTeamSlots);
            _opponentDetailScrollItem.TeamTitleTextMesh.doNotTranslate = true;
            _opponentDetailScrollItem.TeamTitleTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PassionOneFontData;
            _opponentDetailScrollItem.TeamTitleTextMesh.text = ArenaOpponent.Name;

            _opponentDetailScrollItem.SetDisplayTeam(ArenaOpponent.ArenaDefenseTeam);
        }

        // A new coroutine starts on each show and runs while IsShowing holds, so each one stops
        // once the panel hides.
        StartCoroutine(MagnetScrollableAreaCoroutine());
    }

    /// <summary>
    /// The checks run in order: empty team, cost against the level allowance, then stamina and
    /// stage requirements for stage battles. The first failure opens a dialog and returns, and only
    /// when every check passes does the method branch on PanelState.
    /// </summary>
    private void HandleStartBattleOnClick ()
    {
        // Make sure there is at least one unit in team
        var team = SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown);
        // The loop stops at the first unit it finds, and reaching the last index with every slot
        // null means the team is empty.
        for (int i = 0; i < team.Length; i++)
        {
            if (team[i] != null) break;

            if (i == team.Length - 1)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Bring some units along to battle!", "Ok", null, true, false);
                return;
            }
        }

        // See if cost is valid
        var totalTeamCost = 0;
        // Sums the cost of the units present. With unit costs 3, 5 and 4 and an allowance of 10,
        // the total of 12 is rejected.
        for (int i = 0; i < team.Length; i++)
        {
            if (team[i] == null) continue;
            var unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(team[i].UnitNum);
            totalTeamCost += unitData.Cost;
        }
        var portalCost = UserData.CalculateTeamCost(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.CalculateCurLvl());
        if (totalTeamCost > portalCost)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "The team cost is too high for your level!", "Ok", null, true, false);
            return;
        }

        if (PanelState == State.SelectingHostTeam || PanelState == State.SelectingSPTeam)
        {
            // The dialog's buttons get handlers that each remove both subscriptions, so a later
            // dialog does not rerun this refill offer.
            if (StageData != null && StageData.StaminaReq > SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Stamina)
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "You do not have enough stamina. Use 10 gem to restore stamina?", "Ok", "Cancel", true, true);
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandleRestoreStaminaOkBtnOnClick;
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleRestoreStaminaCancelBtnOnClick;
                return;
            }
            // The requirement check uses the difficulty picked on AdventurePanel, not anything
            // stored in this panel.
            if (!StageDataUtility.IsRequirementCleared(StageData.Requirements, SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedDifficulty))
            {
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "You lack the requirements to play this stage!", "Ok", null, true, false);
                return;
            }
        }
        // Hosting does not start a game here and hands control to CoOpPanel instead.
        if (PanelState == State.SelectingHostTeam)
        {
            SolvaraMonoSingletonPanel<CoOpPanel>.Instance.IsHost = true;
            SolvaraMonoSingletonPanel<CoOpPanel>.Instance.HandleHostFinishPrebattleSelection();
        }
        else if (PanelState == State.SelectingSPTeam)
        {
            tk2dUIAudioManager.Instance.Play(_startBattleSfx);

            // The team on screen becomes the active team, and the team setup is pushed only when
            // it actually changed.
            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex != _curTeamShown)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex = _curTeamShown;
                SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
            }

            // If are have not seen the cutscene for this stage before, 
            // or if "always show" setting is turned on, set cutscene flag for next load
            if (!SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(StageData.Id)
                || SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.CutscenesAlwaysOn)
            {
                CoreGameCutscenesManager.StageId = StageData.Id;
            }

            // The game start is asynchronous, and HandleOnStartSinglePlayerGameComplete fills the
            // game setup once it returns.
            SolvaraMonoSingleton<UserDataService>.Instance.StartSinglePlayerGame(WorldData, ChapterData, StageData, FriendToBring,
                 HandleOnStartSinglePlayerGameComplete);
            // Runs after the next menu load to reopen the adventure panel on the same world. The
            // chapter is restored only when the world id is positive.
            MainMenuManager.ACTION_ON_LOADSCENE = () =>
            {
                SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedWorld = WorldData;
                if (WorldData.Id > 0)
                {
                    SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedChapter = ChapterData;
                }
                else
                {
                    SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedChapter = null;
                }
                SolvaraMonoSingletonPanel<AdventurePanel>.Instance.AnimateIn();
            };
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
            // Holds the overlay on the scene change until the completion callback sets
            // AllowSceneChange to true after the start succeeds.
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
        }
        else if (PanelState == State.SelectingArenaTeam)
        {
            tk2dUIAudioManager.Instance.Play(_startBattleSfx);

            if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex != _curTeamShown)
            {
                SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex = _curTeamShown;
                SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();
            }
            SolvaraMonoSingleton<ArenaService>.Instance.StartGame(ArenaOpponent.MongoId, HandleOnStartArenaGameComplete);
            MainMenuManager.ACTION_ON_LOADSCENE = () =>
            {
                SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
            };
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.SceneToLoad = "CoreGameScene";
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = false;
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateIn();
        }
    }

    /// <summary>
    /// On failure the overlay is dismissed and the panel stays usable. On success the static setup
    /// read by the battle scene is built from this panel's stage data, the shown team and the
    /// server's seed and ids.
    /// </summary>
    private void HandleOnStartSinglePlayerGameComplete (bool success, UserDataService.StartGameReturnData returnData)
    {
        if (!success)
        {
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
        }
        else
        {
            CoreGameManager.Setup = new CoreGameSetup();
            CoreGameManager.Setup.GameMode = GameModeEnum.SinglePlayerPve;
            CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
            CoreGameManager.Setup.WorldId = WorldData.Id;
            CoreGameManager.Setup.ChapterId = ChapterData.Id;
            CoreGameManager.Setup.StageId = StageData.Id;
            CoreGameManager.Setup.ChapterName = ChapterData.Name.Replace("\n", " "); // RemoveLineBreaks
            CoreGameManager.Setup.ChapterCreationTimestamp = ChapterData.CreationTimestamp;
            CoreGameManager.Setup.StageData = returnData.StageData;
            CoreGameManager.Setup.WorldType = WorldData.Type;

            // The friend's leader is added after the user's units, so it always takes the last
            // index of Team1StartingUnits.
            var team1Units = new List<UserUnitData>(GameGlobals.NumTeamSlots + 1);
            team1Units.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown));
            if (FriendToBring != null) team1Units.Add(FriendToBring.LeaderUnit);
            CoreGameManager.Setup.Team1StartingUnits = team1Units.ToArray();

            CoreGameManager.Setup.FriendBrought = FriendToBring;
            CoreGameManager.Setup.IsFriendBroughtStranger = IsFriendToBringStranger;
            CoreGameManager.Setup.TeamIdx = 1;
            CoreGameManager.Setup.PlayerIdx = 0;
            // A new int array is all zeros, so every team 1 unit belongs to player 0.
            CoreGameManager.Setup.Team1UnitsPlayerIdx = new int[CoreGameManager.Setup.Team1StartingUnits.Length];
            CoreGameManager.Setup.Team2StartingUnits = null;
            CoreGameManager.Setup.GameInstanceId = returnData.GameInstanceId;
            CoreGameManager.Setup.AtkBonusMultiplier = 0;
            CoreGameManager.Setup.HpBonusMultiplier = 0;

            CoreGameManager.IsLoadingSavedGame = false;
            // Disabling the start button keeps a second click from starting another game while the
            // scene loads.
            _startBtn.enabled = false;
            tk2dUIAudioManager.Instance.FadeBgm(1);
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
        }
    }

    /// <summary>
    /// On failure the arena service is reset and the arena panel reopened before the overlay hides.
    /// On success the opponent's defense team becomes team 2.
    /// </summary>
    private void HandleOnStartArenaGameComplete (bool success, ArenaGameData returnData)
    {
        if (!success)
        {
            SolvaraMonoSingleton<ArenaService>.Instance.Reset();
            SolvaraMonoSingletonPanel<ArenaPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AnimateOut(true);
        }
        else
        {
            CoreGameManager.Setup = new CoreGameSetup();
            CoreGameManager.Setup.GameMode = GameModeEnum.Arena;
            CoreGameManager.Setup.RandomSeed = returnData.RandomSeed;
            CoreGameManager.Setup.ChapterName = "Arena";

            var team1Units = new List<UserUnitData>(GameGlobals.NumTeamSlots + 1);
            team1Units.AddRange(SolvaraMonoSingleton<PersistentDataController>.Instance.User.GetTeam(_curTeamShown));
            CoreGameManager.Setup.Team1StartingUnits = team1Units.ToArray();

            CoreGameManager.Setup.TeamIdx = 1;
            CoreGameManager.Setup.PlayerIdx = 0;
            CoreGameManager.Setup.Team1UnitsPlayerIdx = new int[CoreGameManager.Setup.Team1StartingUnits.Length];
            CoreGameManager.Setup.OpponentName = ArenaOpponent.Name;
            CoreGameManager.Setup.OpponentLeague = ArenaOpponent.League;
            CoreGameManager.Setup.OpponentRating = ArenaOpponent.Rating;
            CoreGameManager.Setup.OpponentLevel = ArenaOpponent.CalculateCurLvl();
            CoreGameManager.Setup.Team2StartingUnits = ArenaOpponent.ArenaDefenseTeam;
            CoreGameManager.Setup.GameInstanceId = returnData.MongoId;
            // Every defense unit is assigned to player 1, which keeps it apart from the local
            // player's units at 0.
            CoreGameManager.Setup.Team2UnitsPlayerIdx = new int[CoreGameManager.Setup.Team2StartingUnits.Length];
            for (int i = 0; i < CoreGameManager.Setup.Team2UnitsPlayerIdx.Length; i++)
            {
                CoreGameManager.Setup.Team2UnitsPlayerIdx[i] = 1;
            }
            // Arena battles carry the service's victory aura multipliers, while stage battles set
            // both to 0.
            CoreGameManager.Setup.HpBonusMultiplier = SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAuraHpMultiplier;
            CoreGameManager.Setup.AtkBonusMultiplier = SolvaraMonoSingleton<ArenaService>.Instance.MyVictoryAuraAtkMultiplier;

            CoreGameManager.IsLoadingSavedGame = false;
            _startBtn.enabled = false;
            tk2dUIAudioManager.Instance.FadeBgm(1);
            SolvaraMonoSingletonPanel<SceneTransitionTipsOverlay>.Instance.AllowSceneChange = true;
        }
    }

    /// <summary>
    /// Both subscriptions are removed before anything else, so the dialog that may open next does
    /// not run this handler again.
    /// </summary>
    private void HandleRestoreStaminaOkBtnOnClick ()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRestoreStaminaOkBtnOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRestoreStaminaCancelBtnOnClick;

        if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems >= GameGlobals.StaminaRefillCost)
        {
            // The result is only acted on when the purchase succeeds, and a failure shows nothing.
            SolvaraMonoSingleton<ShopService>.Instance.PurchaseStaminaRestore(delegate(bool arg1, string arg2)
            {
                if (arg1)
                {
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
                    SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Stamina Refilled!", "Your stamina is refilled!", "Ok", null, true, true);
                }
            });
        }
        else
        {
            // Too few gems turns the dialog into a shop offer, with its own pair of handlers that
            // also remove each other.
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle", "Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += HandlePurchaseGemOnClick;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandlePurchaseGemCancelOnClick;
        }
    }

    /// <summary>
    /// Cancelling only removes the refill handlers and leaves the panel as it was.
    /// </summary>
    private void HandleRestoreStaminaCancelBtnOnClick ()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleRestoreStaminaOkBtnOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleRestoreStaminaCancelBtnOnClick;
    }

    /// <summary>
    /// Removes the gem-offer handlers and opens the shop on its gem section.
    /// </summary>
    private void HandlePurchaseGemOnClick ()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;

        SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn();
        SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Gems);
    }

    private void HandlePurchaseGemCancelOnClick ()
    {
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandlePurchaseGemOnClick;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandlePurchaseGemCancelOnClick;
    }

    /// <summary>
    /// Only the target changes, and the coroutine scrolls the area toward it on later frames. The
    /// clamp keeps the last page in place.
    /// </summary>
    private void OnRightBtnClick ()
    {
        _curTeamShown++;
        _curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
    }

    private void OnLeftBtnClick ()
    {
        _curTeamShown--;
        _curTeamShown = Mathf.Clamp(_curTeamShown, 0, GameGlobals.NumTeamsTotal - 1);
        _scrollPercent = (float)_curTeamShown / (GameGlobals.NumTeamsTotal - 1);
    }

    /// <summary>
    /// Called every frame by the coroutine, so each arrow hides on the first or last page as soon
    /// as it is reached.
    /// </summary>
    private void SetLeftRightBtnActive ()
    {
        _rightBtn.gameObject.SetActive(_curTeamShown + 1 < GameGlobals.NumTeamsTotal);
        _leftBtn.gameObject.SetActive(_curTeamShown > 0);
    }

    /// <summary>
    /// Touch tracking for swipes, where Vector2.zero stands for "no touch recorded yet".
    /// </summary>
    private Vector2 _touchInitPosition;
    private int _initCurTeamShown;
    private Vector2 _lastTouchPosition;

    /// <summary>
    /// Each frame, while the background is pressed, the page follows the drag. Once it is released,
    /// a long enough swipe that stayed on the same page moves one page, and the area eases toward
    /// the chosen page.
    /// </summary>
    private IEnumerator MagnetScrollableAreaCoroutine ()
    {
        while (IsShowing)
        {
            SetLeftRightBtnActive();
            if (_scrollableArea.backgroundUIItem.IsPressed)
            {
                // Snaps to the nearest page. With five teams a scroll value of 0.6 gives
                // round(2.4) = 2.
                _curTeamShown = Mathf.RoundToInt(_scrollableArea.Value * (GameGlobals.NumTeamsTotal - 1));
                _scrollPercent = (float) _curTeamShown / (GameGlobals.NumTeamsTotal - 1);

                // The first pressed frame records the starting page and position, so the release
                // branch can tell whether the drag changed page.
                if (_touchInitPosition == Vector2.zero)
                {
                    _initCurTeamShown = _curTeamShown;
                    _touchInitPosition = Input.mousePosition;
                    _lastTouchPosition = Input.mousePosition;
                }

                _lastTouchPosition = Input.mousePosition;
            }
            else
            {
                // Determine scroll percent
                if (_initCurTeamShown == _curTeamShown)
                {
                    // A drag beyond 15% of the screen width that did not reach a new page still
                    // turns one page. On a 1000 pixel screen a left drag of 200 passes -150 and
                    // shows the next team.
                    if (_lastTouchPosition.x - _touchInitPosition.x < -Screen.width * 0.15f)
                    {
                        _curTeamShown = Mathf.Min(_curTeamShown + 1, GameGlobals.NumTeamsTotal - 1);
                        _scrollPercent = (float) _curTeamShown / (GameGlobals.NumTeamsTotal - 1);
                    }
                    else if (_lastTouchPosition.x - _touchInitPosition.x > Screen.width * 0.15f)
                    {
                        _curTeamShown = Mathf.Max(_curTeamShown - 1, 0);
                        _scrollPercent = (float) _curTeamShown / (GameGlobals.NumTeamsTotal - 1);
                    }
                }

                // Clearing the positions means later released frames measure no drag and move no
                // page again.
                _touchInitPosition = Vector3.zero;
                _lastTouchPosition = Vector3.zero;
                // Stopping swipe velocity keeps the area's own momentum from fighting the easing
                // below.
                _scrollableArea.SwipeScrollingVelocity = 0f;
                // Moves a fraction 5 × deltaTime of the remaining distance each frame, about 0.083
                // at 60 fps, so the area slows as it nears the page.
                _scrollableArea.SetScrollPercentWithoutEvent(Mathf.Lerp(_scrollableArea.Value, _scrollPercent, Time.deltaTime*5f));
            }

            yield return null;
        }
    }
}
