/*
 * Heals the unit by a level-scaled share of the damage it deals, through its after-damage event.
 * This happens only against targets of its own element and only while the unit is still alive.
 */
using UnityEngine;

public class SapElementPS : PassiveSkillBase
{
    public float PercentToRecover;
    public float PercentGain;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Regenerates HP equal to {0} of all damage inflicted by this unit to enemies of the same element.", (PercentToRecover + PercentGain * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) {
        base.Init(unitEntity, skillLvl);

        unitEntity.AfterDamageTarget += obj =>
            {
                if (unitEntity.CurHp <= 0)
                {
                    return;
                }
                if (unitEntity.AssignedUnitData.Elem != obj.Target.AssignedUnitData.Elem)
                {
                    return;
                }
                // Example: 200 damage with a 0.05 base and 0.01 gain at level 3 heals
                // FloatToInt(200 × 0.07) = 14.
                int hpToRecover = Utility.FloatToInt((obj.OriginalDmg + obj.AdditionalDmg) * (PercentToRecover + PercentGain * (skillLvl - 1)));
                unitEntity.RecoverHealth(unitEntity, this, hpToRecover);
            };
    }
}
