/*
 * Gives the active player unit a number of strikes that stop enemies from healing, counted from
 * skill level, one chosen attribute and unit level. Activate moves the aura if needed, sets
 * _hitsLeft and subscribes to that unit's strike hits and to the end of the player turn. Each hit
 * on a target spends one charge, adds or refreshes a FesterStatus and shows a toast; running out
 * of charges or the turn ending calls Deactivate, which removes both subscriptions.
 */
using System;

public class FesterSS : SpecialSkillBase
{
    public int BaseFesterHits = 1;
    public float GainPerLvl = 0.5f;
    
    /// <summary>
    /// Selects which of the caster's stats adds bonus hits in CalculateAdditionalHits, and is shown
    /// in upper case in the description.
    /// </summary>
    public AttributeEnum AttributeType;
    public int StatusNumTurns = 3;

    private int _hitsLeft;
    private WanJiaQiu _skillActiveOnUnit;
    
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit's first " + (BaseFesterHits + Utility.FloatToInt((skillLvl % 2) == 1 ? (skillLvl - 1) * GainPerLvl : (skillLvl) * GainPerLvl)) + " attacks will prevent enemy from healing. No. of effective strikes increase with " + AttributeType.ToString().ToUpper() + " and unit level.";
    }
    
    public override void Activate()
    {
        if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
            _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(
                                    UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f,
                                    () =>
                                    {
                                        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
                                    })
                                );
        }

        // Same parity rule as the description: with GainPerLvl 0.5 and base 1, level 3 gives 1 + 1
        // = 2 base hits before attribute bonuses.
        _hitsLeft = BaseFesterHits + Utility.FloatToInt((_skillLvl % 2) == 1 ? (_skillLvl - 1) * GainPerLvl : (_skillLvl) * GainPerLvl);
        _hitsLeft += CalculateAdditionalHits();
        
        // The active unit is captured here so Deactivate unsubscribes from the same unit that was
        // subscribed.
        _skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
        _skillActiveOnUnit.AfterStrikeHit += HandleCollisionWithEnemyUnit;
        CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
    }

    public override void Deactivate()
    {
        _skillActiveOnUnit.AfterStrikeHit -= HandleCollisionWithEnemyUnit;
        CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
        base.Deactivate();
    }

    private void HandleCollisionWithEnemyUnit(DamageObject dmgObj)
    {
        // A hit without a target spends no charge and skips the deactivation check.
        if (dmgObj.Target == null)
        {
            return;
        }

        if (_hitsLeft > 0)
        {
            _hitsLeft--;
            // Searches with null for both name and originator, and the result decides whether a
            // new status is added.
            var status = dmgObj.Target.StatusControl.Find<FesterStatus>(null, null);
            if (status == null)
            {
                status = new FesterStatus();
                status.Name = name;
                status.Duration = StatusNumTurns;
                dmgObj.Target.StatusControl.Add(status, _unitEntity);
            }
            else if (status.Remaining <= 1)
            {
                status.Remaining = StatusNumTurns;
                status.Duration = StatusNumTurns;
                status.Name = name;
            }
            
            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "FESTER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }

        // Also reached with no charges left, so any surplus hit ends the skill.
        if (_hitsLeft <= 0)
        {
            Deactivate();
        }
    }

    /// <summary>
    /// Every case adds a level term of one hit per 30 levels to the attribute term; for example ATK
    /// 450 at level 60 gives 3 + 2 = 5 extra hits. Attributes without a case add none.
    /// </summary>
    private int CalculateAdditionalHits()
    {
        switch (AttributeType)
        {
            case AttributeEnum.ATK: // +1 for every 150+ ATK
                return Utility.FloatToInt(_unitEntity.UGongJi / 150.0f + _unitEntity.Level / 30.0f);
            case AttributeEnum.HP: // +1 for every 700+ HP
                return Utility.FloatToInt(_unitEntity.UMing / 700.0f + _unitEntity.Level / 30.0f);
            case AttributeEnum.REC: // +1 for every 200+ REC
                return Utility.FloatToInt(_unitEntity.UHuiFu / 200.0f + _unitEntity.Level / 30.0f);
            case AttributeEnum.SPD: // +1 for every 370+ SPD
                return Utility.FloatToInt(_unitEntity.USuDu / 370.0f + _unitEntity.Level / 30.0f);
            default:
                return 0;
        }
    }
}
