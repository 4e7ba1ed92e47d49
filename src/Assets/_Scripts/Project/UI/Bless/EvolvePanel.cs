/*
 * Shows the evolve screen for one owned unit, UserBaseUnit, which must be set before AnimateIn
 * runs. The screen shows the unit's current stats, a preview of its first evolved form, and a grid
 * of same-rarity owned units that the player picks as materials. AnimateIn wires up the grid,
 * button and service events once, then refreshes everything. UpdateUI recomputes material and coin
 * readiness and rebuilds the grid list after each change. The evolve button runs level, coin and
 * material-count checks, warns about team cost and, once confirmed, hands the unit and materials
 * to UserUnitDataService, whose OnEvolveComplete callback starts the fusion animation and records
 * ownership.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class EvolvePanel : NonStackablePanel<EvolvePanel>
{
    #region Inspector Variables

    [SerializeField]
    private tk2dUIItem _sortBtn;
    [SerializeField]
    private TextMeshPro _sortBtnText;
    [SerializeField]
    private UnitStatsPane _baseUnitStats;
    [SerializeField]
    private SpriteRenderer _baseUnitPortrait;
    [SerializeField]
    private tk2dSprite _baseUnitPortraitShadow;
    [SerializeField]
    private UnitStatsPane _evolveUnitStats;
    [SerializeField]
    private SpriteRenderer _evolvedUnitPortrait;
    [SerializeField]
    private tk2dSprite _evolvedUnitPortraitShadow;
    public tk2dUIItem EvolveBtn;
    [SerializeField]
    private tk2dSlicedSprite _evolveBtnFrame;
    [SerializeField]
    private TextMeshPro _unitsRequiredTitleTextMesh;
    [SerializeField]
    private TextMeshPro _unitsRequiredValueTextMesh;
    [SerializeField]
    private TextMeshPro _coinsRequiredTextMesh;
    [SerializeField]
    private UnitsSelectionGrid _unitsSelectionGrid;
    [SerializeField]
    private TextMeshPro _noAvailUnitsTextMesh;
    [SerializeField]
    private tk2dSlicedSprite _backgroundFrame;
    [SerializeField]
    private Transform _btmMaskTransform;
    [SerializeField]
    private Transform _acceptBtnBarTransform;

    #endregion

    #region Properties

    /// <summary>
    /// The unit being evolved. AnimateIn, UpdateUI and the handlers dereference it, so it must be
    /// set before the panel animates in; the back button sets it to null.
    /// </summary>
    public UserUnitData UserBaseUnit { get; set; }
    /// <summary>
    /// Returns the live list, so callers see and can change the current material selection
    /// directly.
    /// </summary>
    public List<UserUnitData> SelectedUnits
    {
        get { return _selectedUnits; }
    }

    public UnitsSelectionGrid UnitsSelectionGrid
    {
        get { return _unitsSelectionGrid; }
    }

    #endregion

    #region Fields

    /// <summary>
    /// Game data for UserBaseUnit, reloaded on every AnimateIn. Its Rarity sets how many materials
    /// are needed, and EvolvedForms[0] gives the target unit and the coin cost.
    /// </summary>
    private UnitData _gameUnitData;
    private bool _isInitialised;
    /// <summary>
    /// Candidate materials in grid order; an icon's index in the grid is its index in this list.
    /// </summary>
    private List<UserUnitData> _selectionGridUnitList;
    /// <summary>
    /// Materials picked by the player, in pick order; their UnitNums are passed to the fusion
    /// animation in this same order.
    /// </summary>
    private List<UserUnitData> _selectedUnits;

    /// <summary>
    /// Static, so the sprite lookups are shared by all instances. -1 means not yet looked up, and
    /// AnimateIn fills all four together when this one is still -1.
    /// </summary>
    private static int _unknownIconSpriteId = -1;
    private static int _selectedOverlayIconSpriteId = -1;
    private static int _lockedOverlayIconSpriteId = -1;
    private static int _leaderOverlayIconSpriteId = -1;

    #endregion

    #region Methods

    public override void AnimateIn(float offset = 0)
    {
        base.AnimateIn(offset);

        // One-time setup. Repeating it would add the event handlers again, so they would fire
        // several times, and the 255-unit layout shift would stack.
        if (!_isInitialised)
        {
            _isInitialised = true;

            _selectionGridUnitList = new List<UserUnitData>(30);
            _selectedUnits = new List<UserUnitData>(6);

            if (_unknownIconSpriteId < 0)
            {
                _unknownIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("unknown");
                _selectedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("selected");
                _lockedOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("lock");
                _leaderOverlayIconSpriteId = _unitsSelectionGrid.IconTemplate.Icon.GetSpriteIdByName("leader");
            }

            _unitsSelectionGrid.OnUnitClicked += HandleSelectionGridOnUnitClicked;
            _unitsSelectionGrid.OnUnitIconNeedUpdate += HandleOnSelectionGridOnUnitIconNeedUpdate;

            _unitsSelectionGrid.Initialise();

            //NOTE: Move the bottom sections down for taller resolutions (iPhone X,etc) 
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                // The mask and button bar move down 255 while the background and the grid's
                // visible scroll length grow by the same 255, so the grid fills the freed space.
                Vector3 tempLocalPos = _btmMaskTransform.localPosition;
                tempLocalPos.y -= 255;
                _btmMaskTransform.localPosition = tempLocalPos;

                tempLocalPos = _acceptBtnBarTransform.localPosition;
                tempLocalPos.y -= 255;
                _acceptBtnBarTransform.localPosition = tempLocalPos;

                Vector2 tempDimension = _backgroundFrame.dimensions;
                tempDimension.y += 255;
                _backgroundFrame.dimensions = tempDimension;

                _unitsSelectionGrid.QuickScrollArea.ScrollableArea.VisibleAreaLength += 255;
            }

            // Returns to the inventory in main-evolve-unit selection mode and drops the current
            // base unit.
            _backBtn.OnClick += () =>
            {
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.SelectMainEvolveUnit;
                SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
                UserBaseUnit = null;
            };

            _sortBtn.OnClick += HandleSortBtnOnClick;

            EvolveBtn.OnClick += HandleEvolveBtnOnClick;

            UserUnitDataService.Instance.OnEvolveComplete += HandleOnEvolveComplete;
        }

        // The material selection is kept only when the description panel's back target is this
        // panel; any other entry starts with nothing picked.
        if (UnitDescriptionPanel.Instance.BackBtnPanelToCall != this)
        {
            _selectedUnits.Clear();
        }

        _sortBtnText.text = PersistentDataController.Instance.UserPref.InventoryFilter.ToString();
        _sortBtnText.color = UnitsInventoryPanel.SortColours[(int) PersistentDataController.Instance.UserPref.InventoryFilter];

        // Reloaded on every opening because UserBaseUnit may be a different unit each time.
        _gameUnitData = UnitDataService.Instance.GetLocalGameUnitData(UserBaseUnit.UnitNum);

        _baseUnitStats.UpdateUIWithAddition(_gameUnitData, UserBaseUnit, 0, 0, 0, 0, 0);
        Sprite tempPortrait = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(UserBaseUnit.UnitNum);
        if (tempPortrait != null)
        {
            _baseUnitPortrait.gameObject.SetActive(true);
            _baseUnitPortraitShadow.gameObject.SetActive(true);
            _baseUnitPortrait.sprite = tempPortrait;
            Vector3 tempShadowScale = _baseUnitPortraitShadow.scale;
            // Stretches the shadow to 1.2 times the portrait's width. For example, a portrait 2
            // units wide at scale 1 over a shadow sprite whose bounds are 1 unit wide gives an x
            // scale of 2.4.
            tempShadowScale.x = _baseUnitPortrait.sprite.bounds.size.x / _baseUnitPortraitShadow.CurrentSprite.boundsData[1].x * 1.2f * _baseUnitPortrait.transform.localScale.y;
            _baseUnitPortraitShadow.scale = tempShadowScale;
        }
        else
        {
            _baseUnitPortrait.gameObject.SetActive(false);
            _baseUnitPortraitShadow.gameObject.SetActive(false);
        }

        // Below max level the panel still opens, with the level shown in red and a notice dialog;
        // HandleEvolveBtnOnClick repeats this check before doing anything.
        if (UserBaseUnit.CalculateCurLvl(_gameUnitData.ExpCurve, _gameUnitData.MaxLvl) < _gameUnitData.MaxLvl)
        {
            _baseUnitStats.LevelTextMesh.color = SolvaraColor.Red;
            DialogPanel.Instance.AnimateIn();
            DialogPanel.Instance.UpdatePanel(
                "Evolve",
                "Note: This Sphere needs to be at maximum level to evolve",
                "Ok",
                null,
                true, false);
        }
        else
        {
            _baseUnitStats.LevelTextMesh.color = Color.white;
        }

        // Only the first evolved form is previewed and evolved. A unit with no forms hides the
        // preview and skips UpdateUI, which indexes EvolvedForms[0].
        if (_gameUnitData.EvolvedForms.Length > 0)
        {
            int selectedFormIdx = 0;
            EvolveData evolveData = _gameUnitData.EvolvedForms[selectedFormIdx];
            UnitData evolveUnitData = UnitDataService.Instance.GetLocalGameUnitData(evolveData.EvolveToUnitNum);
            // Past ownership decides whether the target is revealed: a unit owned before shows
            // full stats and a white portrait, otherwise unknown stats and a black silhouette.
            bool evolveUnitOwned = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.UnitsOwnedBefore.Contains(evolveData.EvolveToUnitNum);
            if (evolveUnitOwned)
            {
                // Blessing values carry over, scaled by the base unit's multipliers and floored:
                // HpBless 7 with HPBlessMult 1.5 gives 10.5, which floors to 10.
                _evolveUnitStats.UpdateUI(
                    evolveUnitData,
                    UserBaseUnit.AttrType,
                    1,
                    0,
                    Mathf.FloorToInt(UserBaseUnit.HpBless * _gameUnitData.HPBlessMult),
                    Mathf.FloorToInt(UserBaseUnit.AtkBless * _gameUnitData.AtkBlessMult),
                    Mathf.FloorToInt(UserBaseUnit.SpdBless * _gameUnitData.SpdBlessMult),
                    Mathf.FloorToInt(UserBaseUnit.RecBless * _gameUnitData.RecBlessMult));
            }
            else
            {
                _evolveUnitStats.UpdateUIUnknown(evolveUnitData);
            }

            tempPortrait = null;
            tempPortrait = DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(evolveData.EvolveToUnitNum);
            if (tempPortrait != null)
            {
                _evolvedUnitPortrait.gameObject.SetActive(true);
                _evolvedUnitPortraitShadow.gameObject.SetActive(true);
                _evolvedUnitPortrait.sprite = tempPortrait;
                Vector3 tempShadowScale = _evolvedUnitPortraitShadow.scale;
                tempShadowScale.x = _evolvedUnitPortrait.sprite.bounds.size.x / _evolvedUnitPortraitShadow.CurrentSprite.boundsData[1].x * 1.2f * _evolvedUnitPortrait.transform.localScale.y;
                _evolvedUnitPortraitShadow.scale = tempShadowScale;

                if (evolveUnitOwned)
                {
                    _evolvedUnitPortrait.color = Color.white;
                }
                else
                {
                    _evolvedUnitPortrait.color = Color.black;
                }
            }
            else
            {
                _evolvedUnitPortrait.gameObject.SetActive(false);
                _evolvedUnitPortraitShadow.gameObject.SetActive(false);
            }

            UpdateUI();
        }
        else
        {
            _evolveUnitStats.gameObject.SetActive(false);
            _evolvedUnitPortrait.gameObject.SetActive(false);
            _evolvedUnitPortraitShadow.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Removes the OnEvolveComplete subscription made in AnimateIn, but only while the service
    /// reference is still present.
    /// </summary>
    protected override void OnDestroy()
    {
        if (UserUnitDataService.Reference)
        {
            UserUnitDataService.Reference.OnEvolveComplete -= HandleOnEvolveComplete;
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Fills one row of a list of evolved forms. Rows below EvolvedForms.Length show that form with
    /// the base unit's scaled blessings, later rows are hidden, and row 0 also resets the content
    /// length. It ends with UpdateUI, which rebuilds the grid list.
    /// </summary>
    private void HandleOnUpdateScrollItem(int rowIdx, SolvaraMonoBehaviour scrollItem)
    {
        if (rowIdx == 0)
        {
            _unitsSelectionGrid.SetContentLength((_selectionGridUnitList.Count - 1) / 5 + 1);
        }

        if (rowIdx < _gameUnitData.EvolvedForms.Length)
        {
            scrollItem.gameObject.SetActive(true);
            EvolvePanelScrollItem convertedScrollItem = scrollItem as EvolvePanelScrollItem;
            EvolveData evolveData = _gameUnitData.EvolvedForms[rowIdx];
            UnitData evolveUnitData = UnitDataService.Instance.GetLocalGameUnitData(evolveData.EvolveToUnitNum);
            convertedScrollItem.EvolvedUnitStats.UpdateUI(
                evolveUnitData,
                UserBaseUnit.AttrType,
                1,
                0,
                Mathf.FloorToInt(UserBaseUnit.HpBless * _gameUnitData.HPBlessMult),
                Mathf.FloorToInt(UserBaseUnit.AtkBless * _gameUnitData.AtkBlessMult),
                Mathf.FloorToInt(UserBaseUnit.SpdBless * _gameUnitData.SpdBlessMult),
                Mathf.FloorToInt(UserBaseUnit.RecBless * _gameUnitData.RecBlessMult));
        }
        else
        {
            scrollItem.gameObject.SetActive(false);
        }

        UpdateUI();
    }

    private void HandleSortBtnOnClick()
    {
        // Cycles through nine filter values, so index 8 wraps back to 0.
        int nextFilterIdx = (int) PersistentDataController.Instance.UserPref.InventoryFilter + 1;
        nextFilterIdx = nextFilterIdx % 9;
        PersistentDataController.Instance.UserPref.InventoryFilter = (InventoryFilterEnum) nextFilterIdx;

        // Units are re-sorted before the candidate list is rebuilt, because the grid order follows
        // User.Units.
        PersistentDataController.Instance.User.SortUnits();
        FilterSelectedUnitsList();

        _sortBtnText.text = PersistentDataController.Instance.UserPref.InventoryFilter.ToString();
        _sortBtnText.color = UnitsInventoryPanel.SortColours[(int) PersistentDataController.Instance.UserPref.InventoryFilter];
    }

    /// <summary>
    /// Rebuilds the candidate list from all owned units, skipping the base unit itself, units whose
    /// MaxLvl is 1, and units whose rarity differs from the base unit's. It then resizes and
    /// refreshes the grid.
    /// </summary>
    private void FilterSelectedUnitsList()
    {
        _selectionGridUnitList.Clear();

        for (int i = 0; i < PersistentDataController.Instance.User.Units.Count; i++)
        {
            UserUnitData userUnitData = PersistentDataController.Instance.User.Units[i];
            if (UserBaseUnit == userUnitData)
            {
                continue;
            }
            UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(userUnitData.UnitNum);
            if (unitData.MaxLvl == 1)
            {
                continue;
            }
            if (_gameUnitData.Rarity != unitData.Rarity)
            {
                continue;
            }
            _selectionGridUnitList.Add(userUnitData);
        }

        // Rows of five, rounded up: 12 candidates give 11/5+1 = 3 rows. With no candidates, -1/5
        // truncates to 0, so one row remains.
        _unitsSelectionGrid.SetContentLength((_selectionGridUnitList.Count - 1) / 5 + 1);
        _unitsSelectionGrid.Refresh(true);
    }

    /// <summary>
    /// Binds one grid icon to the candidate at the same index. Icons past the end of the list are
    /// hidden and their unit cleared. Work done for icon 0 covers the whole grid: it toggles the
    /// no-units label and resets the content length.
    /// </summary>
    private void HandleOnSelectionGridOnUnitIconNeedUpdate(int iconIdx, UnitSelectionGridUnitIcon icon)
    {
        if (iconIdx == 0)
        {
           if (_selectionGridUnitList.Count <= 0)
           {
                _noAvailUnitsTextMesh.gameObject.SetActive(true);
           }
           else
           {
               _noAvailUnitsTextMesh.gameObject.SetActive(false);
           }

            _unitsSelectionGrid.SetContentLength((_selectionGridUnitList.Count - 1) / 5 + 1);
        }

        if (iconIdx < _selectionGridUnitList.Count)
        {
            icon.gameObject.SetActive(true);

            UserUnitData userUnitData = _selectionGridUnitList[iconIdx];
            icon.AssociatedPlayerUnitData = userUnitData;

            tk2dSpriteCollectionData iconSpriteCollection = DynamicAssetsManager.Instance.GetIconSpriteCollectionByUnit(userUnitData.UnitNum);
            // Icon sprites are named by UnitNum; a missing name returns -1, so the unknown sprite
            // id is used instead.
            int iconSpriteIdx = iconSpriteCollection.GetSpriteIdByName(userUnitData.UnitNum.ToString());
            if (iconSpriteIdx != -1)
            {
                icon.Icon.SetSprite(iconSpriteCollection, iconSpriteIdx);
            }
            else
            {
                icon.Icon.SetSprite(iconSpriteCollection, _unknownIconSpriteId);
            }

            // Only the first matching state is shown. Team members get the grey "TEAM" look and no
            // overlay; otherwise the leader, lock or selected overlay is used, in that order.
            if (PersistentDataController.Instance.User.IsUnitInTeam(userUnitData))
            {
                icon.CenterTextMesh.text = "TEAM";
                icon.Icon.color = UnitsInventoryPanel.ColorIconGrey;
                icon.IconOverlay.gameObject.SetActive(false);
            }
            else
            {
                icon.CenterTextMesh.text = string.Empty;
                icon.Icon.color = Color.white;

                if (PersistentDataController.Instance.User.IsLeaderUnit(userUnitData))
                {
                    icon.IconOverlay.gameObject.SetActive(true);
                    icon.IconOverlay.SetSprite(_leaderOverlayIconSpriteId);
                }
                else if (userUnitData.Lock)
                {
                    icon.IconOverlay.gameObject.SetActive(true);
                    icon.IconOverlay.SetSprite(_lockedOverlayIconSpriteId);
                }
                else if(_selectedUnits.Contains(userUnitData))
                {
                    icon.IconOverlay.gameObject.SetActive(true);
                    icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
                }
                else
                {
                    icon.IconOverlay.gameObject.SetActive(false);
                }
            }
            // The lower label shows the value for the current inventory filter, tinted with that
            // filter's colour.
            icon.LowerTextMesh.text = UnitsInventoryPanel.FilterString(userUnitData);
            icon.LowerTextMesh.color = UnitsInventoryPanel.SortColours[(int)PersistentDataController.Instance.UserPref.InventoryFilter];
        }
        else
        {
            icon.gameObject.SetActive(false);
            icon.AssociatedPlayerUnitData = null;
        }
    }

    /// <summary>
    /// Toggles a candidate in or out of the selection. Locked, leader and team units are refused,
    /// and so is an eleventh pick while 10 are held. Refusals shake the icon; successes refresh
    /// through UpdateUI. This cap is separate from the exact count, Rarity, that evolving needs.
    /// </summary>
    private void HandleSelectionGridOnUnitClicked(int iconIdx, UnitSelectionGridUnitIcon icon)
    {
        bool hasClickFail = false;

        UserUnitData userUnitData = icon.AssociatedPlayerUnitData;
        if (userUnitData.Lock)
        {
            hasClickFail = true;
        }
        else if (PersistentDataController.Instance.User.IsLeaderUnit(userUnitData))
        {
            hasClickFail = true;
        }
        else if (PersistentDataController.Instance.User.IsUnitInTeam(userUnitData))
        {
            hasClickFail = true;
        }
        else if (_selectedUnits.Contains(userUnitData))
        {
            _selectedUnits.Remove(userUnitData);
            icon.IconOverlay.gameObject.SetActive(false);
        }
        else if (_selectedUnits.Count < 10)
        {
            _selectedUnits.Add(userUnitData);
            icon.IconOverlay.gameObject.SetActive(true);
            icon.IconOverlay.spriteId = _selectedOverlayIconSpriteId;
        }
        else
        {
            hasClickFail = true;
        }

        if (hasClickFail)
        {
            // A new shake is skipped while one is running, because the tweens are relative and a
            // second one starting midway would leave the icon offset.
            List<Tween> tweens = Go.tweensWithTarget(icon.transform, true);
            if (tweens.Count > 0)
            {
                return;
            }

            TweenChain chain = new TweenChain();
            // The x moves are +7, -14 and +7, which sum to zero, so the icon ends where it
            // started.
            chain.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7, 0, 0), true).setEaseType(EaseType.QuadOut)));
            chain.append(Go.to(icon.transform, 0.1f, new TweenConfig().localPosition(new Vector3(-14, 0, 0), true).setEaseType(EaseType.QuadInOut)));
            chain.append(Go.to(icon.transform, 0.05f, new TweenConfig().localPosition(new Vector3(7, 0, 0), true).setEaseType(EaseType.QuadIn)));
            chain.play();
        }
        else
        {
            UpdateUI();
        }
    }

    /// <summary>
    /// Refreshes the requirement readout and the evolve button colour, then rebuilds the grid.
    /// Materials count as ready only when the selected count equals Rarity exactly; coins do when
    /// CoinCost is at most the user's coins. Example: Rarity 3 with two picks shows "3 STARS
    /// MATERIALS" and a red "2/3", and the button turns red. It reads EvolvedForms[0], so the unit
    /// needs at least one form.
    /// </summary>
    private void UpdateUI()
    {
        bool sufficientMaterialUnits = true;
        int selectedFormIdx = 0;

        // The singular "STAR" is used only for rarity 1.
        _unitsRequiredTitleTextMesh.text = string.Concat(_gameUnitData.Rarity, _gameUnitData.Rarity > 1 ? " STARS MATERIALS" : " STAR MATERIALS");
        _unitsRequiredValueTextMesh.text = string.Concat(_selectedUnits.Count, '/', _gameUnitData.Rarity);

        _coinsRequiredTextMesh.text = _gameUnitData.EvolvedForms[selectedFormIdx].CoinCost.ToString("n0");

        if (_selectedUnits.Count != _gameUnitData.Rarity)
        {
            _unitsRequiredValueTextMesh.color = SolvaraColor.Red;
            sufficientMaterialUnits = false;
        }
        else
        {
            _unitsRequiredValueTextMesh.color = SolvaraColor.Green;
        }

        if (_gameUnitData.EvolvedForms[selectedFormIdx].CoinCost <= PersistentDataController.Instance.User.Currencies.Coins)
        {
            _coinsRequiredTextMesh.color = SolvaraColor.Green;
        }
        else
        {
            _coinsRequiredTextMesh.color = SolvaraColor.Red;
            sufficientMaterialUnits = false;
        }

        if (sufficientMaterialUnits)
        {
            _evolveBtnFrame.SetSprite("sliceSpriteButtonGreen");
        }
        else
        {
            _evolveBtnFrame.SetSprite("sliceSpriteButtonRed");
        }

        // Rebuilding here keeps the grid's overlays in step with the new selection.
        FilterSelectedUnitsList();
    }

    /// <summary>
    /// Checks run in order: max level, coins, then exactly Rarity materials. Each failure shows a
    /// one-button dialog and returns. If all pass, it builds a team-cost warning and opens a
    /// confirm dialog, subscribing to both of its buttons.
    /// </summary>
    private void HandleEvolveBtnOnClick()
    {
        int selectedFormIdx = 0;
        EvolveData evolveData = _gameUnitData.EvolvedForms[selectedFormIdx];

        if (UserBaseUnit.CalculateCurLvl(_gameUnitData.ExpCurve, _gameUnitData.MaxLvl) < _gameUnitData.MaxLvl)
        {
            DialogPanel.Instance.AnimateIn();
            DialogPanel.Instance.UpdatePanel(
                "Evolve",
                "Main unit needs to be at max level to evolve!",
                    "Ok",
                    null,
                true, false);
            return;
        }

        if (PersistentDataController.Instance.User.Currencies.Coins < evolveData.CoinCost)
        {
            DialogPanel.Instance.AnimateIn();
            DialogPanel.Instance.UpdatePanel(
                "Evolve",
                "You have insufficient coins!",
                    "Ok",
                    null,
                true, false);
            return;
        }

        if (_selectedUnits.Count < _gameUnitData.Rarity)
        {
            DialogPanel.Instance.AnimateIn();
            DialogPanel.Instance.UpdatePanel(
                "Evolve",
                "Insufficient evolve units selected",
                    "Ok",
                    null,
                true, false);
            return;
        }
        else if (_selectedUnits.Count > _gameUnitData.Rarity)
        {
            DialogPanel.Instance.AnimateIn();
            DialogPanel.Instance.UpdatePanel(
                "Evolve",
                "Too many evolve units selected",
                    "Ok",
                    null,
                true, false);
            return;
        }

        // For each team that holds the base unit, the evolved unit's extra cost is added to the
        // team's summed cost. The first team over capacity supplies the warning and stops the
        // loop. Example: capacity 50, team cost 45 and a form 8 dearer give 53, so the warning is
        // shown; a negative diffCost lowers the total.
        int currentTeamCapacity = UserData.CalculateTeamCost(PersistentDataController.Instance.User.Progression.CalculateCurLvl());
        int evolveToUnitNum = evolveData.EvolveToUnitNum;
        UnitData evolveToUnitData = UnitDataService.Instance.GetLocalGameUnitData(evolveToUnitNum);
        int diffCost = evolveToUnitData.Cost - _gameUnitData.Cost;
        string teamExceededCostWarningMsg = string.Empty;
        for (int i = 0; i < PersistentDataController.Instance.User.TeamData.Length && teamExceededCostWarningMsg.Equals(string.Empty); i++)
        {
            UserUnitData[] team = PersistentDataController.Instance.User.GetTeam(i);

            int teamCost = 0;
            bool isBaseUnitInTeam = false;
            for (int j = 0; j < team.Length; j++)
            {
                if (team[j] == null)
                {
                    continue;
                }
                UnitData unitData = UnitDataService.Instance.GetLocalGameUnitData(team[j].UnitNum);
                teamCost += unitData.Cost;
                if (isBaseUnitInTeam == false && team[j] == UserBaseUnit)
                {
                    isBaseUnitInTeam = true;
                }
            }

            if (isBaseUnitInTeam && teamCost + diffCost > currentTeamCapacity)
            {
                teamExceededCostWarningMsg = "Your current max. team cost is " + currentTeamCapacity + ". If you evolve this sphere, you will need " + (teamCost + diffCost) + " team cost to equip it.";
                break;
            }
        }

        DialogPanel.Instance.AnimateIn();
        DialogPanel.Instance.UpdatePanel(
            "Evolve",
            teamExceededCostWarningMsg + "Proceed with evolution?",
            "Ok",
            "Cancel",
            true, true);
        // DialogPanel is shared, so both handlers remove both subscriptions, whichever button is
        // pressed.
        DialogPanel.Instance.OkBtn.OnClick += HandleEvolveConfirmDialogOkBtnOnClick;
        DialogPanel.Instance.CancelBtn.OnClick += HandleEvolveConfirmDialogCancelBtnOnClick;
    }

    /// <summary>
    /// Removes the dialog subscriptions, then passes the fusion animation the result of
    /// UserBaseUnit.Clone() and the materials' UnitNums in pick order. It then asks the service to
    /// evolve to form 0 with the selected units; the result comes back through
    /// HandleOnEvolveComplete.
    /// </summary>
    private void HandleEvolveConfirmDialogOkBtnOnClick()
    {
        DialogPanel.Instance.OkBtn.OnClick -= HandleEvolveConfirmDialogOkBtnOnClick;
        DialogPanel.Instance.CancelBtn.OnClick -= HandleEvolveConfirmDialogCancelBtnOnClick;

        int[] materialUnitsArr = new int[_selectedUnits.Count];
        for (int i = 0; i < materialUnitsArr.Length; i++)
        {
            materialUnitsArr[i] = _selectedUnits[i].UnitNum;
        }

        // Set before EvolveUnit is called, so the animation receives the unit's state from before
        // the evolution.
        FusionAnimationPanel.Instance.MainUnitInitialClone = UserBaseUnit.Clone();
        FusionAnimationPanel.Instance.MaterialUnitsNum = materialUnitsArr;

        int selectedFormIdx = 0;
        EvolveData evolveData = _gameUnitData.EvolvedForms[selectedFormIdx];
        UserUnitDataService.Instance.EvolveUnit(UserBaseUnit, evolveData.EvolveToUnitNum, _selectedUnits.ToArray());
     }

    private void HandleEvolveConfirmDialogCancelBtnOnClick()
    {
        DialogPanel.Instance.OkBtn.OnClick -= HandleEvolveConfirmDialogOkBtnOnClick;
        DialogPanel.Instance.CancelBtn.OnClick -= HandleEvolveConfirmDialogCancelBtnOnClick;
    }

    /// <summary>
    /// Runs on the service's completion event. It clears the selection, points the leader at the
    /// evolved unit if the base unit was the leader, and starts the fusion animation with the
    /// result. It also broadcasts to chat when IsToastWhenSummon is positive, and records the new
    /// unit number as owned.
    /// </summary>
    private void HandleOnEvolveComplete(UserUnitDataService.EvolveUnitReturnData returnData)
    {
        _selectedUnits.Clear();

        // Checked against UserBaseUnit, which still refers to the old unit here, before the leader
        // reference is replaced.
        if (PersistentDataController.Instance.User.IsLeaderUnit(UserBaseUnit))
        {
            PersistentDataController.Instance.User.LeaderUnit = returnData.EvolvedUnit;
            MainMenuTopBar.Instance.UpdateUI();
        }

        FusionAnimationPanel.Instance.MainUnitFused = returnData.EvolvedUnit;
        FusionAnimationPanel.Instance.AnimateIn();

        UnitData gameUnitData = UnitDataService.Instance.GetLocalGameUnitData(returnData.EvolvedUnit.UnitNum);
        if (gameUnitData.IsToastWhenSummon > 0)
        {
            ChatService.Instance.UnitBroadcast(returnData.EvolvedUnit, UserUnitChatBroadcastType.Evolve);
        }

        PersistentDataController.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(returnData.EvolvedUnit.UnitNum);
        PersistentDataController.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned++;
    }

    #endregion
}
