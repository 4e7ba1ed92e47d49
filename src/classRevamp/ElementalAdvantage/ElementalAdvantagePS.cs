/*
 * Cuts incoming damage by a level-scaled share when the attacker is weak to this unit's element.
 * The cut is applied before the damage is taken.
 */
using UnityEngine;

/* ElementalAdvantage: x% dmg reduction from element unit's weak to. */
public class ElementalAdvantagePS : PassiveSkillBase
{
  public float PercentageDmgReduction;
  public float PercentGain;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "Further reduces damage by attacks from the element this unit is strong against by " +
           (PercentageDmgReduction + PercentGain * (skillLvl - 1)).ToString("#0.#%") + ".";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    unitEntity.BeforeTakingDamage += (obj) =>
    {
      if (obj.Originator.IsWeakToElement(unitEntity.AssignedUnitData.Elem))
      {
        var reducedOrigDmg = Utility.FloatToInt(obj.OriginalDmg * (PercentageDmgReduction + PercentGain * (skillLvl - 1)));
        var reducedAdditionalDmg = Utility.FloatToInt(obj.AdditionalDmg * (PercentageDmgReduction + PercentGain * (skillLvl - 1)));
        // The cut is computed from both damage parts but taken only off AdditionalDmg. For
        // example, 100 original and 20 additional at 0.1 removes 10 + 2 = 12, leaving
        // AdditionalDmg at -8 and a total of 92.
        obj.AdditionalDmg -= (reducedOrigDmg + reducedAdditionalDmg);
      }
    };
  }
}
