/*
 * Cuts incoming support-skill damage by a level-scaled share when the damage element matches this
 * unit's own element.
 */
using UnityEngine;

/* ElementalShell: x% dmg reduction from friendship skills attacks of same element. */
public class ElementalShellPS : PassiveSkillBase
{
  public float PercentageDmgReduction;
  public float PercentGain;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "Receives " + (PercentageDmgReduction + PercentGain * (skillLvl - 1)).ToString("#0.#%") +
           " less damage from support skill hits of enemies that are of the same element as itself.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    unitEntity.BeforeTakingDamage += (obj) =>
    {
      if (obj.DamageType == DamageType.FS)
      {
        if (obj.Element == unitEntity.AssignedUnitData.Elem)
        {
          var reducedOrigDmg = Utility.FloatToInt(obj.OriginalDmg * (PercentageDmgReduction + PercentGain * (skillLvl - 1)));
          var reducedAdditionalDmg = Utility.FloatToInt(obj.AdditionalDmg * (PercentageDmgReduction + PercentGain * (skillLvl - 1)));
          // The cut is computed from OriginalDmg and AdditionalDmg and taken entirely off
          // AdditionalDmg. For example, 200 and 0 at 0.15 makes AdditionalDmg -30, so the total
          // falls to 170.
          obj.AdditionalDmg -= (reducedOrigDmg + reducedAdditionalDmg);
        }
      }
    };
  }
}
