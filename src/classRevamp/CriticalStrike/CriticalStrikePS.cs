/*
 * Raises the unit's critical-hit chance once at Init by the level-scaled amount. The amount is
 * added to the StatusControl parameters with +=, so it sums with any other value already there.
 */
using UnityEngine;

/* Critical Strike: x% of Critical Damage for all attacks. */
public class CriticalStrikePS : PassiveSkillBase
{
  public float PercentageChance;
  public float ChanceGain;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "This unit's attacks have a " + (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") +
           " chance to deal a critical hit, increasing that attack's damage by 50%.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    unitEntity.StatusControl.Parameters.CriticalPctChance += PercentageChance + ChanceGain * (skillLvl - 1);
  }
}
