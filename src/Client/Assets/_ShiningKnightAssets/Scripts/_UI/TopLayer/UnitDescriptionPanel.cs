/*
 * Shows one unit's details in a scrollable panel, in one of two layouts. The first serves a
 * user-owned or virtual unit: it reads static unit data by unit number and uses the user's own
 * skill levels and blessings. The second serves a live unit entity, listing its current statuses
 * and its attacks. Callers set DisplayMode and the matching UserUnitToShow or UnitEntityToShow
 * before AnimateIn. AnimateIn builds the name header, portrait, rarity stars, stats pane and a
 * vertical list of rows taken from a pool that grows through GetScrollItemAtIdx. A tap on the
 * scroll background that does not turn into a drag closes the panel and reopens
 * BackBtnPanelToCall. A pending lock change makes AnimateOut call the team-setup update.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UnitDescriptionPanel : NonStackablePanel<UnitDescriptionPanel>
{
    /// <summary>
    /// ShowUserUnit and ShowVirtualUnit both use the user-unit layout; only ShowVirtualUnit also
    /// hides the lock toggle.
    /// </summary>
    public enum DisplayModeEnum
    {
        ShowUserUnit,
        ShowCoreGameUnit,
        ShowVirtualUnit,
    }
    
    [SerializeField]
    private tk2dSlicedSprite    _nameBackingSlicedSprite;
    [SerializeField]
    private TMPro.TextMeshPro   _nameTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _unitNumTextMesh;
    [SerializeField]
    private tk2dUIToggleButton  _lockToggle;
    [SerializeField]
    private ParticleSystem      _particleSys;
    [SerializeField]
    private SpriteRenderer      _unitSprite;
    [SerializeField]
    private tk2dSprite          _unitSpriteShadow;
    [SerializeField]
    private TMPro.TextMeshPro   _statsAugmentTypeTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _raceTextMesh;
    [SerializeField]
    private tk2dSprite[]        _rarityStars;
    [SerializeField]
    private UnitStatsPane       _statsPane;
    [SerializeField]
    private tk2dUIScrollableArea    _scrollableArea;
    [SerializeField]
    private UnitDescriptionPanelSkillNStatusScrollItem  _scrollItemTemplate;
    [SerializeField]
    private TMPro.TextMeshPro   _scrollItemStatusesTitle;
    [SerializeField]
    private TMPro.TextMeshPro   _scrollItemAttackTitle;
    [SerializeField]
    private tk2dUIItem          _shareBtn;
    
    private bool                    _isInitialised;
    /// <summary>
    /// Row pool. Entry 0 is the template itself, added on the first AnimateIn. Further rows are
    /// cloned on demand and are only ever deactivated, never destroyed.
    /// </summary>
    private List<UnitDescriptionPanelSkillNStatusScrollItem>    _scrollItems            = new List<UnitDescriptionPanelSkillNStatusScrollItem>();
    /// <summary>
    /// Touch-down position on the scroll background, used to tell a tap from a drag.
    /// </summary>
    private Vector2                 _scrollAreaDownPosition;
    /// <summary>
    /// Set once a press moves more than 15 units; it keeps the release from closing the panel.
    /// </summary>
    private bool                    _userScrollSoShouldNotClosePanel;
    /// <summary>
    /// Flips on every toggle, so two toggles cancel out and only an odd number of changes triggers
    /// the team-setup update on close.
    /// </summary>
    private bool                    _isLockToggledToUpdateServer;

    public DisplayModeEnum  DisplayMode     { get; set; }
    public UnitEntity       UnitEntityToShow{ get; set; }
    public UserUnitData     UserUnitToShow  { get; set; }
    public PanelBase        BackBtnPanelToCall { get; set; }
    /// <summary>
    /// In the China region the setter does nothing, so the button stays hidden after the first
    /// AnimateIn.
    /// </summary>
    public bool             ShowShareBtn    { set { if (GameGlobals.Region != ReleaseRegion.China) _shareBtn.gameObject.SetActive(value); } }

    public override void AnimateIn(float offset = 0)
    {
        // The base panel's AnimateIn runs before the one-time setup and before the content is
        // filled in.
        base.AnimateIn(offset);
        
        if (!_isInitialised)
        {
            _isInitialised = true;
            _backBtn.OnClick += HandleBackBtn;
            _scrollableArea.backgroundUIItem.OnDown += delegate 
            { 
                // Each new press records its start point and clears the drag flag from the
                // previous press.
                _scrollAreaDownPosition         = tk2dUIManager.Instance.ResultTouch.position;
                _userScrollSoShouldNotClosePanel = false;
            };
            _scrollableArea.backgroundUIItem.OnDownAndHold += delegate 
            { 
                // A squared distance above 225 means the finger moved more than 15 units. For
                // example, moving by (10, 12) gives 100 + 144 = 244, which counts as a scroll.
                if ((tk2dUIManager.Instance.ResultTouch.position - _scrollAreaDownPosition).sqrMagnitude > 225f)
                {
                    _userScrollSoShouldNotClosePanel = true;
                }
            };
            _scrollableArea.backgroundUIItem.OnUp += delegate 
            { 
                // A press that never became a drag acts as a tap outside the content and closes
                // the panel.
                if (!_userScrollSoShouldNotClosePanel)
                {
                    HandleBackBtn();
                }
            };
            _lockToggle.OnToggle        += delegate(tk2dUIToggleButton a)
            {
                // In the entity layout there is no user unit, so toggles are ignored.
                if (UserUnitToShow == null)
                    return;
                
                UserUnitToShow.Lock             = _lockToggle.IsOn;
                _isLockToggledToUpdateServer    = !_isLockToggledToUpdateServer;
            };
            _shareBtn.OnClick               += HandleShareBtnOnClick;

            _shareBtn.gameObject.SetActive(false);
            // The template becomes pool entry 0, so GetScrollItemAtIdx(0) reuses it instead of
            // cloning.
            _scrollItems.Add(_scrollItemTemplate);

            // Screens taller than 1.75 times their width get 250 more visible scroll length: a
            // 1080×2160 screen has ratio 2.0 and qualifies, while a 768×1024 screen (1.33)
            // qualifies only in CoreGameScene.
            if (tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width > 1.75f)
            {
                _scrollableArea.VisibleAreaLength += 250;
            }
            else
            {
                if (Application.loadedLevelName.Equals("CoreGameScene"))
                    _scrollableArea.VisibleAreaLength += 250;
            }
        }

        if (DisplayMode == DisplayModeEnum.ShowUserUnit
            || DisplayMode == DisplayModeEnum.ShowVirtualUnit)
        {
            UpdateUIUserUnit();
        }
        else
        {
            UpdateUIUnitEntity();
        }
        
        // Resets the scroll position to the top for each unit without firing scroll events.
        _scrollableArea.SetScrollPercentWithoutEvent(0);
        _particleSys.Play();
    }

    private void HandleBackBtn()
    {
        if (BackBtnPanelToCall != null)
        {
            // The caller panel is reopened, then the reference is cleared so a later open without
            // a caller does not bring back the old one.
            BackBtnPanelToCall.AnimateIn(0);
            BackBtnPanelToCall = null;
        }
        AnimateOut(true);
    }
    
    public override void AnimateOut(bool setInactiveAfterAnimateOut)
    {
        if (_isLockToggledToUpdateServer)
        {
            // Runs only if the lock was toggled an odd number of times since the last lockable
            // unit was shown.
            SolvaraMonoSingleton<UserUnitDataService>.Instance.UpdateTeamSetup();    
        }
        
        _shareBtn.gameObject.SetActive(false);
        _particleSys.Stop();
        // With the unit cleared, any further lock toggles are ignored until a new unit is set.
        UserUnitToShow  = null;
        base.AnimateOut(setInactiveAfterAnimateOut);
    }

    private void UpdateUIUserUnit()
    {
        // Only the user layout with a MongoId longer than one character shows the lock. The change
        // flag is reset only in that branch.
        if (UserUnitToShow.MongoId == null || UserUnitToShow.MongoId.Length <= 1 || DisplayMode == DisplayModeEnum.ShowVirtualUnit)
        {
            //~ for non-mongo ID unit (eg. event12)
            _lockToggle.gameObject.SetActive(false);
        }
        else
        {
            _lockToggle.gameObject.SetActive(true);
            _lockToggle.IsOn                = UserUnitToShow.Lock;
            _isLockToggledToUpdateServer    = false;
        }
        
        var unitData                    = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(UserUnitToShow.UnitNum);
        
        _nameTextMesh.text              = unitData.Name == null ? string.Empty : unitData.Name;
        var dimension                   = _nameBackingSlicedSprite.dimensions;
        var localPosition               = _nameTextMesh.transform.localPosition;
        // The name backing is the text width plus 100, kept within 300 to 900. For example, a
        // width of 150 gives 300, 500 gives 600, and 1000 gives 900.
        dimension.x                     = Mathf.Clamp(Utility.CalculateTextWidth(_nameTextMesh, _nameTextMesh.text) + 100, 300, 900);
        _nameBackingSlicedSprite.dimensions         = dimension;
        _nameTextMesh.transform.localPosition       = localPosition;
        
        _unitNumTextMesh.text           = "NO. " + UserUnitToShow.UnitNum;
        
        var unitSprite              = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UserUnitToShow.UnitNum);
        if (unitSprite != null)
        {
            _unitSprite.gameObject.SetActive(true);
            _unitSprite.sprite          = unitSprite;
            var spriteSize              = _unitSprite.sprite.bounds.size.x;
            var sizeRatioShiftedAlpha   = _unitSpriteShadow.scale;
            // Scales the shadow so it is 1.2 times the portrait's width, using boundsData[1].x as
            // the shadow sprite's width. For example, a portrait 4 wide over a shadow 2 wide gives
            // an x scale of 2.4.
            sizeRatioShiftedAlpha.x     = spriteSize / _unitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
            _unitSpriteShadow.scale     = sizeRatioShiftedAlpha;
        }
        else
        {
            _unitSprite.gameObject.SetActive(false);
            _unitSpriteShadow.gameObject.SetActive(false);
        }
        
        
        // The attribute type enum name is shown with underscores turned into spaces, so a name
        // such as X_Y appears as X Y.
        _statsAugmentTypeTextMesh.text  = UserUnitToShow.AttrType.ToString().Replace('_', ' ');

        _raceTextMesh.text              = unitData.Race;

        // Stars below Rarity are lit, stars from Rarity up to the highest evolved rarity are drawn
        // dark at half alpha, and the rest are hidden. For example, Rarity 3 and a max of 5 with 6
        // stars gives 3 lit, 2 dark and 1 hidden.
        var maxRarity                   = GetMaxRarity(unitData);
        for (int i = 0; i < _rarityStars.Length; i++)
        {
            if ((i < unitData.Rarity))
            {
                _rarityStars[i].gameObject.SetActive(true);
                _rarityStars[i].color = new Color(1, 1, 1, 1);
            }
            else if ((i < maxRarity))
            {
                _rarityStars[i].gameObject.SetActive(true);
                _rarityStars[i].color = new Color(0, 0, 0, 0.5f);
            }
            else
            {
                _rarityStars[i].gameObject.SetActive(false);
            }
        }
        
        // The user layout shows base stats with all five additions at zero and keeps the EXP row
        // visible.
        _statsPane.UpdateUIWithAddition(unitData, UserUnitToShow, 0, 0, 0, 0, 0);
        _statsPane.ExpRootNode.SetActive(true);
        
        dimension = _statsPane.BackgroundSlicedSprite.dimensions;
        // The stats background grows to fit the lore text: 225 plus the text height.
        dimension.y = 225 + Utility.CalculateTextHeight(_statsPane.LoreTextMesh, _statsPane.LoreTextMesh.text);
        _statsPane.BackgroundSlicedSprite.dimensions = dimension;
        
        // idxCounter is the index of the last pool row in use, with -1 meaning none. yOffset is
        // where the next row's top goes. Each row is placed at -yOffset, then yOffset advances by
        // the row's height plus 10. For example, a 425-high stats pane puts the first row at -435,
        // and if that row is 200 high the next goes at -645.
        int idxCounter          = -1;
        float yOffset           = _statsPane.BackgroundSlicedSprite.dimensions.y + 10;
        _scrollItemStatusesTitle.gameObject.SetActive(false);
        _scrollItemAttackTitle.gameObject.SetActive(false);
        
        //~ set attacks start
        if (unitData.SS.Length > 1)
        {
            // The active skill row is added only when the SS name is longer than one character.
            idxCounter++;
            var scrollItem          = GetScrollItemAtIdx(idxCounter);
            scrollItem.gameObject.SetActive(true);
            scrollItem.UpdateUI(SkillType.ss, unitData.SS, UserUnitToShow.SSLvl, false);

            localPosition           = scrollItem.transform.localPosition;
            localPosition.y         = -yOffset;
            scrollItem.transform.localPosition  = localPosition;
            yOffset                 += scrollItem.Background.dimensions.y + 10;
        }
        if (unitData.FS.Length > 1)
        {
            // Same rule for the support skill: an FS name of one character or less adds no row.
            idxCounter++;
            var scrollItem          = GetScrollItemAtIdx(idxCounter);
            scrollItem.gameObject.SetActive(true);
            scrollItem.UpdateUI(SkillType.fs, unitData.FS, UserUnitToShow.FSLvl, false);
            
            localPosition           = scrollItem.transform.localPosition;
            localPosition.y         = -yOffset;
            scrollItem.transform.localPosition  = localPosition;
            yOffset                 += scrollItem.Background.dimensions.y + 10;
        }

        // At most three passives are listed; indices past the end of Passives are skipped.
        for (int j = 0; j < 3; j++)
        {
            if (j >= unitData.Passives.Length) continue;
            
            idxCounter++;
            var scrollItem          = GetScrollItemAtIdx(idxCounter);
            // UpdateUI returns false when the skill fails to load. The row is then hidden and the
            // counter stepped back, so the next row reuses this pool slot.
            var updateSuccess       = scrollItem.UpdateUI(SkillType.ps, unitData.Passives[j], UserUnitToShow.GetPSLvl(j), false);
            if (updateSuccess)
            {
                scrollItem.gameObject.SetActive(true);
                    
                localPosition       = scrollItem.transform.localPosition;
                localPosition.y     = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset             += scrollItem.Background.dimensions.y + 10;
            }
            else
            {
                scrollItem.gameObject.SetActive(false);
                idxCounter--;
            }
        }
        //~ set attacks end
        
        //~ Set passives start
        var npUpgradeCount      = UserUnitToShow.HpBless + UserUnitToShow.AtkBless
            + UserUnitToShow.SpdBless + UserUnitToShow.RecBless;
        // The blessing row's level is the sum of the four blessing counts. Each nonzero stat is
        // listed as count × the unit's multiplier, formatted with at most two decimals and
        // separated by newlines. For example, HpBless 3 with HPBlessMult 2.5 gives "HP +7.5", and
        // AtkBless 2 with a multiplier of 10 adds "ATK +20" on the next line.
        if (npUpgradeCount > 0)
        {
            idxCounter++;
            var scrollItem          = GetScrollItemAtIdx(idxCounter);
            scrollItem.gameObject.SetActive(true);
            
            // Tracks whether an entry has already been written, so newlines go only between
            // entries and never before the first one.
            var isOtherStatBoosted  = false;
            StringBuilder   boostString = new StringBuilder(64);
            if (UserUnitToShow.HpBless > 0)
            {
                boostString.Append("HP +" + (UserUnitToShow.HpBless * unitData.HPBlessMult).ToString("0.##"));
                isOtherStatBoosted  = true;
            }
            if (UserUnitToShow.AtkBless > 0)
            {
                if (isOtherStatBoosted) boostString.Append('\n');
                boostString.Append("ATK +" + (UserUnitToShow.AtkBless * unitData.AtkBlessMult).ToString("0.##"));
                isOtherStatBoosted  = true;
            }
            if (UserUnitToShow.SpdBless > 0)
            {
                if (isOtherStatBoosted) boostString.Append('\n');
                boostString.Append("SPD +" + (UserUnitToShow.SpdBless * unitData.SpdBlessMult).ToString("0.##"));
                isOtherStatBoosted  = true;
            }
            if (UserUnitToShow.RecBless > 0)
            {
                if (isOtherStatBoosted) boostString.Append('\n');
                boostString.Append("REC +" + (UserUnitToShow.RecBless * unitData.RecBlessMult).ToString("0.##"));
                isOtherStatBoosted  = true;
            }
            
            scrollItem.UpdateUI("PASSIVE", "Spark's Blessings", boostString.ToString()
                , "LV", npUpgradeCount.ToString());
            localPosition           = scrollItem.transform.localPosition;
            localPosition.y         = -yOffset;
            scrollItem.transform.localPosition  = localPosition;
            yOffset                 += scrollItem.Background.dimensions.y + 10;
        }
        //~ Set passives end
        
        for (int i = idxCounter + 1; i < _scrollItems.Count; i++)
        {
            // Rows past the last one used are hidden, so leftovers from a unit shown earlier do
            // not appear.
            _scrollItems[i].gameObject.SetActive(false);
        }
        
        // The content length is set to yOffset, so scrolling covers every row plus the final
        // 10-unit gap.
        _scrollableArea.ContentLength = yOffset;
    }

    private void UpdateUIUnitEntity()
    {
        // The entity layout takes static data from the entity itself, and its header shows
        // unitData.Id rather than a user unit number.
        var unitData                    = UnitEntityToShow.AssignedUnitData;
        
        _nameTextMesh.text              = unitData.Name == null ? string.Empty : unitData.Name;
        var dimension                   = _nameBackingSlicedSprite.dimensions;
        var localPosition               = _nameTextMesh.transform.localPosition;
        dimension.x                     = Mathf.Clamp(Utility.CalculateTextWidth(_nameTextMesh, _nameTextMesh.text) + 100, 300, 900);
        _nameBackingSlicedSprite.dimensions         = dimension;
        _nameTextMesh.transform.localPosition       = localPosition;
        
        _unitNumTextMesh.text           = "NO. " + unitData.Id;
        
        //portrait sprite
        var unitSprite                  = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(UnitEntityToShow.AssignedUnitData.Id);
        if (unitSprite != null)
        {
            _unitSprite.gameObject.SetActive(true);
            _unitSprite.sprite              = unitSprite;
            var spriteSize                  = _unitSprite.sprite.bounds.size.x;
            var sizeRatioShiftedAlpha       = _unitSpriteShadow.scale;
            sizeRatioShiftedAlpha.x         = spriteSize / _unitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
            _unitSpriteShadow.scale         = sizeRatioShiftedAlpha;
        }
        else
        {
            _unitSprite.gameObject.SetActive(false);
            _unitSpriteShadow.gameObject.SetActive(false);
        }

        _raceTextMesh.text              = unitData.Race;

        var maxRarity                   = GetMaxRarity(unitData);
        for (int i = 0; i < _rarityStars.Length; i++)
        {
            if ((i < unitData.Rarity))
            {
                _rarityStars[i].gameObject.SetActive(true);
                _rarityStars[i].color = new Color(1, 1, 1, 1);
            }
            else if ((i < maxRarity))
            {
                _rarityStars[i].gameObject.SetActive(true);
                _rarityStars[i].color = new Color(0, 0, 0, 0.5f);
            }
            else
            {
                _rarityStars[i].gameObject.SetActive(false);
            }
        }
        
        // The entity layout hides EXP and lore and uses a fixed 200-high stats background, so rows
        // start at -210.
        _statsPane.ExpRootNode.SetActive(false);
        _statsPane.LoreTextMesh.gameObject.SetActive(false);
        dimension               = _statsPane.BackgroundSlicedSprite.dimensions;
        dimension.y             = 200;
        _statsPane.BackgroundSlicedSprite.dimensions    = dimension;
        
        int idxCounter          = -1;
        float yOffset           = _statsPane.BackgroundSlicedSprite.dimensions.y + 10;
        
        //~ Statuses start
        if (UnitEntityToShow.StatusControl.Statuses.Count > 0)
        {
            // The statuses heading takes 70 units, and one row per active status follows it.
            _scrollItemStatusesTitle.gameObject.SetActive(true);
            localPosition       = _scrollItemStatusesTitle.transform.localPosition;
            localPosition.y     = -yOffset;
            _scrollItemStatusesTitle.transform.localPosition    = localPosition;
            yOffset             += 70f;
            
            for (int i = 0; i < UnitEntityToShow.StatusControl.Statuses.Count; i++)
            {
                idxCounter++;
                var scrollItem  = GetScrollItemAtIdx(idxCounter);
                scrollItem.gameObject.SetActive(true);
                scrollItem.UpdateUI(UnitEntityToShow.StatusControl.Statuses[i]);
                
                localPosition   = scrollItem.transform.localPosition;
                localPosition.y = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset         += scrollItem.Background.dimensions.y + 10;
            }
        }
        else
        {
            _scrollItemStatusesTitle.gameObject.SetActive(false);
        }
        //~ Statuses end
        
        //~ Attacks
        _scrollItemAttackTitle.gameObject.SetActive(true);
        // The attacks heading is always shown, even when no attack rows follow.
        localPosition           = _scrollItemAttackTitle.transform.localPosition;
        localPosition.y         = -yOffset;
        _scrollItemAttackTitle.transform.localPosition  = localPosition;
        yOffset                 += 70f;

        // Any entity that is not a CreepUnit with FSSkills goes to the player branch, which reads
        // it as WanJiaQiu.
        var creepUnit           = UnitEntityToShow as CreepUnit;
        if (creepUnit != null && creepUnit.FSSkills != null)
        {
            //is creep unit
            _statsAugmentTypeTextMesh.text = "???";
            
            // Creep stats come straight from the entity, and the attribute type is masked as "???"
            // above.
            _statsPane.UpdateUI(UnitEntityToShow);
            
            if (creepUnit.FSSkills != null)
            {
                for (int i = 0; i < creepUnit.FSSkills.Length; i++)
                {
                    idxCounter++;
                    var scrollItem          = GetScrollItemAtIdx(idxCounter);
                    scrollItem.gameObject.SetActive(true);
                
                    // Creep attacks are labelled "ATTACK 1", "ATTACK 2" and so on. The level comes
                    // from the creep data's FS entry at the same index and the cooldown from
                    // AttackSkillsCooldown at that index, so both must line up with FSSkills. This
                    // overload shows "TURN" with the cooldown.
                    scrollItem.UpdateUI("ATTACK " + (i + 1), creepUnit.FSSkills[i], creepUnit.AssignedCreepUnitData.FS[i].Lvl
                                        , creepUnit.AttackSkillsCooldown[i], true);
                    localPosition           = scrollItem.transform.localPosition;
                    localPosition.y         = -yOffset;
                    scrollItem.transform.localPosition  = localPosition;
                    yOffset                 += scrollItem.Background.dimensions.y + 10;
                }
            }
            
            if (creepUnit.AssignedCreepUnitData.Passives != null)
            {
                for (int i = 0; i < creepUnit.AssignedCreepUnitData.Passives.Length; i++)
                {
                    idxCounter++;
                    var scrollItem          = GetScrollItemAtIdx(idxCounter);
                    scrollItem.gameObject.SetActive(true);
                    // Passing true leaves the cooldown suffix off the description. A passive that
                    // fails to load is hidden, and its pool slot is reused.
                    var updateStatus        = scrollItem.UpdateUI(SkillType.ps
                                                                  , creepUnit.AssignedCreepUnitData.Passives[i].Name, creepUnit.AssignedCreepUnitData.Passives[i].Lvl, true);
                    
                    if (updateStatus)
                    {
                        localPosition           = scrollItem.transform.localPosition;
                        localPosition.y         = -yOffset;
                        scrollItem.transform.localPosition  = localPosition;
                        yOffset                 += scrollItem.Background.dimensions.y + 10;
                    }
                    else
                    {
                        scrollItem.gameObject.SetActive(false);
                        idxCounter--;
                    }
                }
            }
        }
        else
        {
            //is player
            var userChara       = UnitEntityToShow as WanJiaQiu;
            // Unlike the user layout, underscores are kept in the attribute type name here.
            _statsAugmentTypeTextMesh.text  = userChara.AssignedUserUnitData.AttrType.ToString();
            
            _statsPane.UpdateUI(userChara);

            //~ set attacks start
            if (unitData.SS.Length > 1)
            {
                idxCounter++;
                var scrollItem          = GetScrollItemAtIdx(idxCounter);
                scrollItem.gameObject.SetActive(true);
                scrollItem.UpdateUI(SkillType.ss, unitData.SS, userChara.AssignedUserUnitData.SSLvl, false);

                localPosition           = scrollItem.transform.localPosition;
                localPosition.y         = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset                 += scrollItem.Background.dimensions.y + 10;
            }
            if (unitData.FS.Length > 1)
            {
                idxCounter++;
                var scrollItem          = GetScrollItemAtIdx(idxCounter);
                scrollItem.gameObject.SetActive(true);
                scrollItem.UpdateUI(SkillType.fs, unitData.FS, userChara.AssignedUserUnitData.FSLvl, false);
            
                localPosition           = scrollItem.transform.localPosition;
                localPosition.y         = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset                 += scrollItem.Background.dimensions.y + 10;
            }

            for (int j = 0; j < 3; j++)
            {
                if (j >= unitData.Passives.Length) continue;
                idxCounter++;
                var scrollItem          = GetScrollItemAtIdx(idxCounter);
                scrollItem.gameObject.SetActive(true);
                scrollItem.UpdateUI(SkillType.ps
                                    , unitData.Passives[j], userChara.AssignedUserUnitData.GetPSLvl(j), false);
                localPosition           = scrollItem.transform.localPosition;
                localPosition.y         = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset                 += scrollItem.Background.dimensions.y + 10;
            }
            //~ set attacks end
            
            //~ Set passives start
            var userUnitData        = userChara.AssignedUserUnitData;
            // Here all four stats are always listed on one line, separated by spaces, with default
            // number formatting, even those at zero. The label is "PASSIVE" followed by the
            // passive count, such as "PASSIVE3".
            var npUpgradeCount      = userUnitData.HpBless + userUnitData.AtkBless + userUnitData.SpdBless + userUnitData.RecBless;
            if (npUpgradeCount > 0)
            {
                idxCounter++;
                var scrollItem          = GetScrollItemAtIdx(idxCounter);
                scrollItem.gameObject.SetActive(true);
                
                StringBuilder   boostString = new StringBuilder(64);
                boostString.Append("HP +" + userUnitData.HpBless * unitData.HPBlessMult);
                boostString.Append(" ATK +" + userUnitData.AtkBless * unitData.AtkBlessMult);
                boostString.Append(" SPD +" + userUnitData.SpdBless * unitData.SpdBlessMult);
                boostString.Append(" REC +" + userUnitData.RecBless * unitData.RecBlessMult);
                
                scrollItem.UpdateUI("PASSIVE" + unitData.Passives.Length
                    , "Spark's Blessings", boostString.ToString()
                    , "LV", npUpgradeCount.ToString());
                localPosition           = scrollItem.transform.localPosition;
                localPosition.y         = -yOffset;
                scrollItem.transform.localPosition  = localPosition;
                yOffset                 += scrollItem.Background.dimensions.y + 10;
            }
            //~ Set passives end
        }
        
        for (int i = idxCounter + 1; i < _scrollItems.Count; i++)
        {
            // Rows beyond the last one used are hidden, as in the user layout.
            _scrollItems[i].gameObject.SetActive(false);
        }

        _scrollableArea.ContentLength   = yOffset;
    }
    
    /// <summary>
    /// Clones the template until the pool reaches idx, so a jump of several indices fills the gap.
    /// Clones start at the template's position under the same parent; callers then set each row's
    /// y.
    /// </summary>
    private UnitDescriptionPanelSkillNStatusScrollItem GetScrollItemAtIdx(int idx)
    {
        while (idx >= _scrollItems.Count)
        {
            var newScrollItem           = Instantiate(_scrollItemTemplate, _scrollItemTemplate.transform.position, Quaternion.identity)
                                            as UnitDescriptionPanelSkillNStatusScrollItem;
            newScrollItem.transform.parent  = _scrollItemTemplate.transform.parent;
            _scrollItems.Add(newScrollItem);
        }
        return _scrollItems[idx];
    }

    private void HandleShareBtnOnClick()
    {
        SolvaraMonoSingleton<SolvaraFacebook>.Instance.ShareScreenshot();
    }
    
    /// <summary>
    /// Walks the evolution tree recursively and returns the highest rarity among its end forms. A
    /// unit with no forms returns its own rarity. When forms exist, only what the recursion returns
    /// is compared, not the unit's own rarity. Forms whose data lookup returns null are skipped,
    /// and if all are skipped the result is 0, so no dark stars appear. For example, A (3) → B (4)
    /// → C (5) together with A → D (4) gives 5.
    /// </summary>
    private int GetMaxRarity(UnitData unitData)
    {
        if(unitData.EvolvedForms == null || unitData.EvolvedForms.Length <= 0)
        {
            return unitData.Rarity;
        }
        
        int maxRarity = 0;
        for (int i = 0; i < unitData.EvolvedForms.Length; i++)
        {
            var nextUnitNum = unitData.EvolvedForms[i].EvolveToUnitNum;
            var nextUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(nextUnitNum);
            if (nextUnitData == null)
                continue;
                
            maxRarity = Mathf.Max(GetMaxRarity(nextUnitData), maxRarity);
        }
        
        return maxRarity;
    }
}
