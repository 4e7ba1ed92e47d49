/*
 * After a WanJiaQiu's strike lands, rolls a level-scaled chance to place a DefenseBoostStatus with
 * a negative damage-reduction multiplier on the target for NumTurns turns, then shows a TOUCH
 * toast. Other unit types log an error at Init and get no effect.
 */
using UnityEngine;

/* Enfeebling Touch: x% of n% to reduce defense of opponent for n turns. */
public class EnfeeblingTouchPS : PassiveSkillBase
{
  public float PercentageChance;
  public float ChanceGain;

  /// <summary>
  /// This value is applied negated as AddedDmgReductionMult, so 0.5 lowers the target's damage
  /// reduction by 0.5.
  /// </summary>
  public float DamageReductionPercent = 0.5f;
  public int NumTurns = 3;
  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to increase damage inflicted on struck enemies by " +
           DamageReductionPercent.ToString("#0.#%") + " for " + NumTurns + (NumTurns > 1 ? " turns." : " turn.");
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

    var userUnit = unitEntity as WanJiaQiu;
    if (userUnit == null)
    {
      Debug.LogError("EnfeeblingTouchPS is User unit only skill");
      return;
    }

    userUnit.AfterStrikeHit += (dmgObj) =>
    {
      if (dmgObj.Target == null) return;
      if (_random.Range(0f, 1f) < (PercentageChance + ChanceGain * (skillLvl - 1)))
      {
        // The status is looked up by this skill's name and source unit, so a repeat trigger
        // refreshes the one status instead of stacking another.
        var existingStatus = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>(name, _unitEntity);
        if (existingStatus == null)
        {
          var defenseParams = new DefenseBoostStatus();
          defenseParams.Name = name;
          defenseParams.AddedDmgReductionMult = -DamageReductionPercent;
          defenseParams.Duration = NumTurns;
          dmgObj.Target.StatusControl.Add(defenseParams, _unitEntity);
        }
        else
        {
          // A refresh resets the value and restarts the countdown at the full NumTurns.
          existingStatus.ResetValue(-DamageReductionPercent);
          existingStatus.Duration = NumTurns;
          existingStatus.Remaining = existingStatus.Duration;
        }
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "TOUCH",
            SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem],
            SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
      }
    };
  }
}
