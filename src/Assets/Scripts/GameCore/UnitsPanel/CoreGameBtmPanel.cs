/*
 * Drives the local player's bottom HUD. It covers the team HP bar with shake and a low-HP red
 * frame, an eased coin counter, orb, gem and capture counts, the menu button, and unit icons
 * showing skill cooldowns. Initialise adjusts layout for Arena and Duel, binds the icons to the
 * local team's units, and wires each icon click to HandleActivateSS. HandleActivateSS checks turn
 * and ownership, then opens DialogPanel; its OK and Cancel handlers detach themselves, and OK
 * fires the skill. Per-turn calls rescale the active unit's icon and refresh cooldowns, while
 * Update eases the displayed values every frame.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using TMPro;

/// <summary>
/// Core game panel holding central UI parts
/// which are active in-game, eg in-game menu button,
/// char icons, coin icon, current player hp
/// </summary>
public class CoreGameBtmPanel : SolvaraMonoSingleton<CoreGameBtmPanel>
{
    public tk2dCameraAnchor CameraAnchor;
    public tk2dSprite DamageFrame;
    public GameObject DamageFrameGO;
    /// <summary>
    /// Moved by the shake tween and restored to hpBarOrigPos afterwards.
    /// </summary>
    public Transform ShakeTransform;
    public SolvaraProgressBar HPBar;
    public SolvaraProgressBar HPDamageBar;
    public TextMeshPro HPValueTextMesh;
    public UIUnitsPanelUnitIcon[] UnitIcons;
    public TextMeshPro CoinsGainedTextMesh;
    public TextMeshPro OrbsGainedTextMesh;
    public TextMeshPro GemsGainedTextMesh;
    public TextMeshPro CapturedUnitsCountTextMesh;
    public tk2dUIItem MenuBtn;

    [SerializeField]
    private AudioClip _skillRdySfx;

    /// <summary>
    /// Entry i drives UnitIcons[i]. It points at team 1 or team 2 depending on the local TeamIdx.
    /// </summary>
    private List<WanJiaQiu> _displayedUnitsList;

    // Earnings
    private float _coinsRolledToValue;
    private int _textMeshCoinValue;
    /// <summary>
    /// Callers set this directly. Update rolls the coin text up to it over a few frames.
    /// </summary>
    public int CoinsGained { get; set; }

    // HP values
    private float _hpRolledToValue;
    private float _hpDamageRollToValue;
    private int _textMeshHPValue;
    private int _maxHp;
    public int MaxHp
    {
        get { return _maxHp; }
        // Zeroing the shown value forces Update to redraw the HP text with the new maximum, unless
        // CurHp is 0.
        set { _maxHp = value; _textMeshHPValue = 0; }
    }

    private int _curHp;
    public int CurHp
    {
        get { return _curHp; }
        set 
        {
            // Same shake rule as the enemy panel: only drops shake, at most once per frame, and
            // any running shake is reset to hpBarOrigPos first.
            if (value < _curHp && _lastShakeFrame != Time.frameCount)
            {
                _lastShakeFrame = Time.frameCount;
                if (_hpBarShakeTween != null && _hpBarShakeTween.state == TweenState.Running)
                {
                    _hpBarShakeTween.destroy();
                    ShakeTransform.localPosition = hpBarOrigPos;
                }
                _hpBarShakeTween = Go.to(ShakeTransform, 1, _hpBarShakeTweenConfig);
                _hpBarShakeTween.setOnCompleteHandler((AbstractTween a) =>
                {
                    ShakeTransform.localPosition = hpBarOrigPos;
                });
            }
            _curHp = value; 
            _lastHpValueChangeTime = Time.time;
        }
    }

    private float _lastHpValueChangeTime;
    private TweenConfig _hpBarShakeTweenConfig = new TweenConfig().shake(new Vector3(20, 20, 0), ShakeType.Position, 0);
    private Vector3 hpBarOrigPos;

    private int _lastShakeFrame = -1;

    // Gems and orbs
    private int _orbsGained;
    /// <summary>
    /// Unlike coins, orbs and gems write their text immediately with no easing.
    /// </summary>
    public int OrbsGained
    {
        get { return _orbsGained; }
        set 
        { 
            _orbsGained = value; 
            OrbsGainedTextMesh.text = _orbsGained.ToString();
        }
    }
    private int _gemsGained;
    public int GemsGained
    {
        get { return _gemsGained; }
        set 
        { 
            _gemsGained = value; 
            GemsGainedTextMesh.text = _gemsGained.ToString();
        }
    }

    /// <summary>
    /// Write-only; only the text keeps the value.
    /// </summary>
    public int CapturedUnitsCount
    {
        set { CapturedUnitsCountTextMesh.text = value.ToString(); }
    }

    /// <summary>
    /// Scale given to the icon of the unit whose turn it is.
    /// </summary>
    private static Vector3 _iconActiveScale = new Vector3(1.15f, 1.15f, 1f);

    // Skill activation
    private Tween _hpBarShakeTween;
    /// <summary>
    /// Unit whose skill dialog is open. The OK handler reads it later.
    /// </summary>
    private WanJiaQiu _curActivatingUnitSS;

    void Start()
    {
        MenuBtn.OnClick += () =>
        {
            SolvaraMonoSingletonPanel<CoreGameMenuPanel>.Instance.AnimateIn();
        };
        DamageFrameGO.SetActive(false);
        // A working copy of the frame colour, so Update can ease its alpha without reading the
        // sprite back each frame.
        _damageFrameColorBuf = DamageFrame.color;
    }

    public void Initialise()
    {
        if ( CoreGameManager.Setup.GameMode == GameModeEnum.Arena || 
            CoreGameManager.Setup.GameMode == GameModeEnum.Duel )
        {
            // top cam bounds down a bit
            var offset = CameraAnchor.AnchorOffsetPixels;
            offset.y -= 55f;
            CameraAnchor.AnchorOffsetPixels = offset;

            // In the same two modes, the menu button moves up 24 units alongside the anchor change
            // above.
            MenuBtn.transform.Translate(0, 24, 0);
        }

        // Rest position for the shake; it must be taken before any HP drop.
        hpBarOrigPos = ShakeTransform.localPosition;
        DamageFrame.gameObject.SetActive(true);

        // This is the reverse of EnemyStatusPanel: TeamIdx 2 shows team 2 here, and any other
        // value shows team 1.
        if ( CoreGameManager.Setup.TeamIdx == 2 )
        {
            _displayedUnitsList = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits;
        }
        else
        {
            _displayedUnitsList = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits;
        }

        // Unlike the enemy panel, slots past the end of the list also get the blank sprite instead
        // of being hidden.
        for (int i = 0; i < UnitIcons.Length; i++)
        {
            WanJiaQiu unit = null;
            if ( i < _displayedUnitsList.Count )
            {
                unit = _displayedUnitsList[i];
            }
            if (unit != null)
            {
                UnitIcons[i].AssociatedUserUnit = unit;

                tk2dSpriteCollectionData thumbSprColl = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.AssignedUnitData.Id);
                UnitIcons[i].IconSprite.SetSprite(thumbSprColl, unit.AssignedUnitData.Id.ToString());
                // unit is declared inside the loop, so each icon's lambda captures its own unit
                // rather than the last one.
                UnitIcons[i].UIItem.OnClick += () =>
                {
                    HandleActivateSS(unit);
                };
                if ( unit.SpecialSkillTurnsBeforeUsable < 0)
                {
                    UnitIcons[i].SSCooldownTM.gameObject.SetActive(false);
                }
            }
            else
            {
                tk2dSpriteCollectionData blankSprColl = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                UnitIcons[i].IconSprite.SetSprite(blankSprColl, "blank");
                UnitIcons[i].SSCooldownTM.gameObject.SetActive(false);
                UnitIcons[i].PlayerIdxTM.gameObject.SetActive(false);
                UnitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(false);
            }
        }

        UpdatePlayerTag();

        // The damage bar starts empty and both eased values start at CurHp. After a second of no
        // change, Update moves the damage bar to the current level.
        HPDamageBar.Value = 0;
        _hpRolledToValue = CurHp;
        _hpDamageRollToValue = CurHp;
        
        UpdateForNewTurn();
    }

    public void UpdatePlayerTag()
    {
        // In Coop, each unit shows "P" plus its player index plus one, coloured from PlayersColor.
        // For example, index 0 gives "P1" in PlayersColor[0]. The index comes from
        // Team1UnitsPlayerIdx whichever team is shown.
        if ( CoreGameManager.Setup.GameMode == GameModeEnum.Coop )
        {
            for (int i = 0; i < UnitIcons.Length; i++)
            {
                WanJiaQiu unit = null;
                if (i < _displayedUnitsList.Count)
                {
                    unit = _displayedUnitsList[i];
                }
                if (unit != null)
                {
                    UnitIcons[i].PlayerIdxTM.gameObject.SetActive(true);
                    UnitIcons[i].PlayerIdxTM.text = "P" + (CoreGameManager.Setup.Team1UnitsPlayerIdx[i] + 1);
                    UnitIcons[i].PlayerIdxTM.color = SolvaraColor.PlayersColor[CoreGameManager.Setup.Team1UnitsPlayerIdx[i]];
                }
            }
        }
        else
        {
            for (int i = 0; i < UnitIcons.Length; i++)
            {
                UnitIcons[i].PlayerIdxTM.gameObject.SetActive(false);
            }
        }
    }

    public void UpdateEndOfTurn()
    {
        for (int i = 0; i < UnitIcons.Length; i++)
        {
            // Any enlarged icon springs back to scale 1 over 0.3 s with an elastic ease.
            if (UnitIcons[i].ScaleTransform.localScale != Vector3.one)
            {
                Go.to(UnitIcons[i].ScaleTransform, 0.3f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.ElasticOut));
            }
        }
    }

    public void UpdateForNewTurn()
    {
        for (int i = 0; i < _displayedUnitsList.Count; i++)
        {
            if (_displayedUnitsList[i] == null) continue;

            // The active unit's icon grows to 1.15 and sits at z −3. Every other icon is set to z
            // −2.
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == _displayedUnitsList[i])
            {
                Go.to(UnitIcons[i].ScaleTransform, 0.3f, new TweenConfig().scale(_iconActiveScale).setEaseType(EaseType.ElasticOut));

                var pos = UnitIcons[i].transform.localPosition;
                pos.z = -3;
                UnitIcons[i].transform.localPosition = pos;
            }
            else
            {
                var pos = UnitIcons[i].transform.localPosition;
                pos.z = -2;
                UnitIcons[i].transform.localPosition = pos;
            }
        }
        // Cooldown labels are refreshed after the scaling so they match the new turn.
        UpdateSkillTurns();
    }

    private void HandleActivateSS(WanJiaQiu unit)
    {
        // Opening the dialog requires several things: the unit has a special skill, no description
        // or stage-end panel is showing, it is the local team's turn, the local player owns the
        // active unit, and that unit has not moved yet.
        if (unit.SSSkillBase == null) return;
        if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing) return;
        if (SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing) return;

        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx != CoreGameManager.Setup.TeamIdx) return;
        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) return;
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) return;

        // If any unit on the active team already has its skill active, no dialog opens.
        for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits.Count; i++)
        {
            WanJiaQiu wjq = SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits[i];
            if (wjq != null && wjq.SSSkillBase != null)
            {
                if (wjq.SSSkillBase.IsActive)
                {
                    return;
                }
            }
        }

        _curActivatingUnitSS = unit;

        // Build description string
        bool canActivate = false;
        // The ownership and move conditions were already required above, so the Activate button
        // hinges on the cooldown being exactly 0.
        if ( SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit && 
            unit.SpecialSkillTurnsBeforeUsable == 0 && 
            !SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet)
        {
            canActivate = true;
        }        
        // A skill named X at level 3 gives the title "X (Lv 3)".
        string titleStr = unit.SSSkillBase.name + " (Lv " + unit.AssignedUserUnitData.SSLvl + ")";

        StringBuilder descStrBuilder = new StringBuilder(256);
        descStrBuilder.Append(unit.SSSkillBase.GetDescription(unit.AssignedUserUnitData.SSLvl, false));

        // In SinglePlayerPve, a unit with index 4 gets a note and cannot be activated when
        // IsFriendBroughtStranger is set, even with its cooldown at 0.
        if ( CoreGameManager.Setup.GameMode == GameModeEnum.SinglePlayerPve &&
            unit.UnitIdx == 4 && CoreGameManager.Setup.IsFriendBroughtStranger )
        {
            descStrBuilder.Append("\n(Add as friend to use skill)");
            canActivate = false;
        }
        else if ( unit.SpecialSkillTurnsBeforeUsable > 0 )
        {
            // A cooldown of 2 appends "(Ready in 2 Turns)".
            descStrBuilder.Append("\n(Ready in " + unit.SpecialSkillTurnsBeforeUsable + " Turns)");
        }

        SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
        // Handlers are attached only when Activate is offered. A close-only dialog adds none, so
        // nothing fires later.
        if (canActivate)
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(titleStr, descStrBuilder.ToString(), "Activate", "Close", true, true);
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += CloseActivateSSDialogOkBtnClicked;
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick += HandleActivateSSDialogCancelOnClick;
        }
        else
        {
            SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(titleStr, descStrBuilder.ToString(), null, "Close", true, false);
        }
    }

    private void CloseActivateSSDialogOkBtnClicked()
    {
        // Both handlers are detached before the checks below. This way an early return still
        // leaves the shared DialogPanel buttons clean for the next dialog.
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= CloseActivateSSDialogOkBtnClicked;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleActivateSSDialogCancelOnClick;
        
        // The same gates are checked again, since the turn or panels may have changed while the
        // dialog was open.
        if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.IsShowing) return;
        if (SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing) return;

        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx != CoreGameManager.Setup.TeamIdx) return;
        if (!SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) return;
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet) return;

        _curActivatingUnitSS.ActivateSpecialSkill();

        // In Coop and Duel, the activation is sent by team and unit index, and the co-op timers
        // are reset.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Coop || CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            SolvaraMonoSingleton<CoreGameNetworkController>.Instance.ActivateSS(_curActivatingUnitSS.TeamIndex, _curActivatingUnitSS.UnitIdx);
            SolvaraMonoSingleton<CoreGameManager>.Instance.ResetCoOpTimers();
        }

        // Refreshed so the icon reflects the skill's new cooldown.
        UpdateSkillTurns();
    }

    private void HandleActivateSSDialogCancelOnClick()
    {
        // Cancel only detaches both handlers; the skill is not touched.
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= CloseActivateSSDialogOkBtnClicked;
        SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -= HandleActivateSSDialogCancelOnClick;
    }

    public void UpdateSkillTurns()
    {
        for (int i = 0; i < _displayedUnitsList.Count; i++)
        {
            if (_displayedUnitsList[i] == null) continue;

            // A positive cooldown shows the count and turns the glow off. At 0, the sound and
            // particles play only when the glow is not yet on. For example, a unit that stays
            // ready across several turns plays the effect once. Negative values are left alone.
            if (_displayedUnitsList[i].SpecialSkillTurnsBeforeUsable > 0)
            {
                UnitIcons[i].SSCooldownTM.text = _displayedUnitsList[i].SpecialSkillTurnsBeforeUsable.ToString();
                UnitIcons[i].SSCooldownTM.fontSize = 50;
                UnitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(false);
            }
            else if (_displayedUnitsList[i].SpecialSkillTurnsBeforeUsable == 0)
            {
                if ( UnitIcons[i].SkillReadyGlowSprite.gameObject.activeSelf )
                    continue;

                tk2dUIAudioManager.Instance.Play(_skillRdySfx);
                UnitIcons[i].ReadyEffectPS.Play();
                UnitIcons[i].SSCooldownTM.text = "SKILL\nREADY!";
                UnitIcons[i].SSCooldownTM.fontSize = 40;
                UnitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(true);                
            }
        }
    }

    /// <summary>
    /// Scratch values reused by Update each frame.
    /// </summary>
    private float _floatBuf;
    private Color _damageFrameColorBuf;
    private Color _unitSkillGlowColorBuf;
    void Update () 
    {
        // Coins ease the same way as HP: deltaTime×3 per frame, until the rounded value matches.
        if (_textMeshCoinValue != CoinsGained)
        {
            _coinsRolledToValue = Mathf.Lerp(_coinsRolledToValue, CoinsGained, Time.deltaTime*3f);            
            _textMeshCoinValue = Mathf.RoundToInt(_coinsRolledToValue);
            CoinsGainedTextMesh.text = _textMeshCoinValue.ToString("n0");
        }

        if (_textMeshHPValue != CurHp)
        {
            _hpRolledToValue = Mathf.Lerp(_hpRolledToValue, CurHp, Time.deltaTime * 3f);
            _textMeshHPValue = Mathf.RoundToInt(_hpRolledToValue);
            HPBar.Value = _hpRolledToValue / MaxHp;
            HPValueTextMesh.text = _textMeshHPValue.ToString("n0") + " / " + MaxHp.ToString("n0");
        }

        if (Time.time - _lastHpValueChangeTime > 1) 
        {
            _hpDamageRollToValue = Mathf.Lerp(_hpDamageRollToValue, CurHp, Time.deltaTime * 3f);
            HPDamageBar.Value = _hpDamageRollToValue / MaxHp;
        }

        // The float casts avoid integer division. Below half HP, the frame's target alpha is 4 ×
        // (damage-bar value − CurHp) / MaxHp. With MaxHp 1000, CurHp 400 and the damage bar at
        // 600, the target is 0.8. It falls toward 0 as the damage bar catches up.
        _floatBuf = (float)_curHp / (float)_maxHp;
        if (_floatBuf < 0.5f)
        {
            _floatBuf = _hpDamageRollToValue - _curHp;
            _floatBuf = _floatBuf / MaxHp;
            DamageFrameGO.SetActive(true);

            _damageFrameColorBuf.a = Mathf.Lerp(_damageFrameColorBuf.a, _floatBuf * 4f, Time.deltaTime * 7f);
            DamageFrame.color = _damageFrameColorBuf;
        }
        else
        {
            // At half HP or more, the frame fades out and is switched off once alpha drops to 0.05
            // or below.
            _damageFrameColorBuf.a = Mathf.Lerp(_damageFrameColorBuf.a, 0, Time.deltaTime * 3f);
            if (_damageFrameColorBuf.a > 0.05f)
            {
                DamageFrame.color = _damageFrameColorBuf;
            }
            else
            {
                DamageFrameGO.SetActive(false);
            }
        }

        _unitSkillGlowColorBuf = Color.white;
        // Alpha follows (sin(t·7)+1)/2, swinging between 0 and 1 about every 0.9 s. It is written
        // to every icon, but only shows where the glow object is active.
        _unitSkillGlowColorBuf.a = (Mathf.Sin(Time.timeSinceLevelLoad*7f) + 1) / 2;
        for (int i = 0; i < UnitIcons.Length; i++)
        {
            UnitIcons[i].SkillReadyGlowSprite.color = _unitSkillGlowColorBuf;
        }
    }
}
