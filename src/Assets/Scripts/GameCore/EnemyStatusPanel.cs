/*
 * Shows the opposing team's HP bar and unit skill icons during Arena and Duel matches; in any
 * other mode Initialise deactivates the panel. Callers push MaxHp and CurHp. The CurHp setter
 * shakes the bar when HP drops and stamps the change time. Update eases the number and main bar
 * toward CurHp every frame, while the damage bar waits a second before catching up. Initialise
 * picks the team opposite the local one, fills the icons, and then calls UpdateForNewTurn, which
 * needs the list Initialise sets.
 */
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

/// <summary>
/// Panel displayed for PvP duels/arena
/// </summary>
public class EnemyStatusPanel : SolvaraMonoSingleton<EnemyStatusPanel>
{
    [SerializeField]
    private TextMeshPro _enemyText;
    [SerializeField]
    private Transform HPBarRootTransform;
    [SerializeField]
    private SolvaraProgressBar HPBar;
    [SerializeField]
    private SolvaraProgressBar HPDamageBar;
    [SerializeField]
    private TextMeshPro HPValueTextMesh;
    [SerializeField]
    private UIUnitsPanelUnitIcon[] UnitIcons;

    /// <summary>
    /// HP value currently drawn. It eases toward CurHp rather than jumping to it.
    /// </summary>
    private float _hpRolledToValue;
    /// <summary>
    /// Trails behind CurHp to draw the damage bar, which shows recently lost HP.
    /// </summary>
    private float _hpDamageRollToValue;
    /// <summary>
    /// Last rounded number written to the text. Update keeps easing until this equals CurHp.
    /// </summary>
    private int _textMeshHPValue;
    private int _maxHp;
    private int _curHp;

    /// <summary>
    /// Stamped on every CurHp set. The damage bar holds still until a second has passed since this
    /// time.
    /// </summary>
    private float _lastHpValueChangeTime;
    private TweenConfig _hpBarShakeTweenConfig = new TweenConfig().shake(new Vector3(20, 20, 0), ShakeType.Position, 0);

    /// <summary>
    /// Frame guard: several HP drops within one frame start only one shake.
    /// </summary>
    private int _lastShakeFrame = -1;
    private Tween _hpBarShakeTween;

    private List<WanJiaQiu> _displayedUnitsList;
    private Vector3 _initHPBarPos;
    
    public int CurHp
    {
        get { return _curHp; }
        set
        {            
            // Only decreases shake the bar; heals and equal values just store the value.
            if (value < _curHp && _lastShakeFrame != Time.frameCount)
            {
                _lastShakeFrame = Time.frameCount;
                // A running shake is destroyed and the bar is snapped back to its rest position
                // first. This makes the new shake start from rest instead of from a displaced
                // point.
                if (_hpBarShakeTween != null && _hpBarShakeTween.state == TweenState.Running)
                {
                    _hpBarShakeTween.destroy();
                    HPBarRootTransform.localPosition = _initHPBarPos;
                }
                _hpBarShakeTween = Go.to(HPBarRootTransform, 1, _hpBarShakeTweenConfig);
                // When the shake finishes, the bar is put back at the rest position recorded in
                // Initialise.
                _hpBarShakeTween.setOnCompleteHandler((AbstractTween a) =>
                {
                    HPBarRootTransform.localPosition = _initHPBarPos;
                });
            }
            _curHp = value;
            _lastHpValueChangeTime = Time.time;
        }
    }

    public int MaxHp
    {
        get { return _maxHp; }
        // Zeroing the shown value makes Update redraw the text with the new maximum, unless CurHp
        // is also 0, in which case 0 equals 0 and nothing redraws.
        set { _maxHp = value; _textMeshHPValue = 0; }
    }
    
    public void Initialise()
    {
        if ( CoreGameManager.Setup.GameMode == GameModeEnum.Arena || 
            CoreGameManager.Setup.GameMode == GameModeEnum.Duel )
        {            
            // Both eased values start at the current HP, so the bars do not sweep up from zero on
            // the first frames.
            _hpRolledToValue = CurHp;
            _hpDamageRollToValue = CurHp;
            // Rest position used to undo shakes; it must be recorded before any HP drop.
            _initHPBarPos = HPBarRootTransform.localPosition;

            // TeamIdx 2 means the local player is on team 2, so the enemy shown is team 1. Any
            // other value shows team 2.
            if (CoreGameManager.Setup.TeamIdx == 2)
            {
                _displayedUnitsList = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits;
            }
            else
            {
                _displayedUnitsList = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2PlayerUnits;
            }

            // There are three cases per icon slot. A slot with a unit gets its thumbnail. A slot
            // inside the list but holding null gets the blank sprite with its overlays hidden. A
            // slot past the list's end is hidden entirely.
            for (int i = 0; i < UnitIcons.Length; i++)
            {
                WanJiaQiu unit = null;
                if (i < _displayedUnitsList.Count)
                {
                    unit = _displayedUnitsList[i];
                }
                if (unit != null)
                {
                    UnitIcons[i].AssociatedUserUnit = unit;

                    tk2dSpriteCollectionData thumbSprColl = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unit.AssignedUnitData.Id);
                    UnitIcons[i].IconSprite.SetSprite(thumbSprColl, unit.AssignedUnitData.Id.ToString());
                    // A negative cooldown hides the counter; zero and positive values are handled
                    // by UpdateForNewTurn.
                    if (unit.SpecialSkillTurnsBeforeUsable < 0)
                    {
                        UnitIcons[i].SSCooldownTM.gameObject.SetActive(false);
                    }
                }
                else if (i < _displayedUnitsList.Count)
                {
                    tk2dSpriteCollectionData blankSprColl = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                    UnitIcons[i].IconSprite.SetSprite(blankSprColl, "blank");
                    UnitIcons[i].SSCooldownTM.gameObject.SetActive(false);
                    UnitIcons[i].PlayerIdxTM.gameObject.SetActive(false);
                    UnitIcons[i].SkillReadyGlowSprite.gameObject.SetActive(false);
                }
                else
                {
                    UnitIcons[i].gameObject.SetActive(false);
                }
            }

            UpdateForNewTurn();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    public void UpdateForNewTurn()
    {
        if ( CoreGameManager.Setup.GameMode == GameModeEnum.Arena || 
            CoreGameManager.Setup.GameMode == GameModeEnum.Duel )
        {
            // Icon i mirrors list entry i, so the list must not be longer than UnitIcons. Null
            // entries are skipped.
            for (int i = 0; i < _displayedUnitsList.Count; i++)
            {
                if (_displayedUnitsList[i] == null) continue;

                // Positive cooldowns show the turn count. Zero shows the ready text. Negative
                // values leave the icon untouched.
                if (_displayedUnitsList[i].SpecialSkillTurnsBeforeUsable > 0)
                {
                    UnitIcons[i].SSCooldownTM.text = _displayedUnitsList[i].SpecialSkillTurnsBeforeUsable.ToString();
                    UnitIcons[i].SSCooldownTM.fontSize = 44;
                }
                else if (_displayedUnitsList[i].SpecialSkillTurnsBeforeUsable == 0)
                {
                    // The ready text is only written while the counter's x scale is above 0.51;
                    // otherwise the previous text stays.
                    if (UnitIcons[i].SSCooldownTM.transform.localScale.x > 0.51f)
                    {
                        UnitIcons[i].SSCooldownTM.text = "SKILL\nREADY!";
                        UnitIcons[i].SSCooldownTM.fontSize = 33.6f;
                    }
                }
            }
        }
    }
    
    void Update()
    {
        if (_textMeshHPValue != CurHp)
        {
            // Lerp closes deltaTime×3 of the gap each frame. At 60 fps that is 0.05, so going from
            // 1000 to 800 shows 990, then about 980.5, and so on, until the rounded value reaches
            // CurHp.
            _hpRolledToValue = Mathf.Lerp(_hpRolledToValue, CurHp, Time.deltaTime * 3f);
            _textMeshHPValue = Mathf.RoundToInt(_hpRolledToValue);
            HPBar.Value = _hpRolledToValue / MaxHp;
            HPValueTextMesh.text = _textMeshHPValue.ToString("n0") + " / " + MaxHp.ToString("n0");
        }

        // Once HP has been steady for over a second, the damage bar eases down at the same rate.
        // This leaves a visible trail of the recent loss.
        if (Time.time - _lastHpValueChangeTime > 1)
        {
            _hpDamageRollToValue = Mathf.Lerp(_hpDamageRollToValue, CurHp, Time.deltaTime * 3f);
            HPDamageBar.Value = _hpDamageRollToValue / MaxHp;
        }
    }


}
