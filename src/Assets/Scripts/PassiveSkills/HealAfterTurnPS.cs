/*
 * After each of the owning unit's turns, heals it by a level-scaled fraction of TotMing or
 * TotHuiFu, chosen by the Modifiers field.
 */
using UnityEngine;

public class HealAfterTurnPS : PassiveSkillBase
{
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float PercentToHeal;
    public float PercentGain;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Regenerates HP equivalent to " + (PercentToHeal + PercentGain * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " +(ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.HP) ? "Max HP" : ModifierTypeHelper.ToString(Modifiers)) +" every turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        unitEntity.AfterTurnEnds += (UnitEntity a) =>
        {
            // Units at or below zero HP are skipped, so a dead unit is not healed.
            if (_unitEntity.CurHp <= 0)
            {
                return;
            }
            int heal = 0;
            // Modifiers is compared for exact equality, so a value with several flags set matches
            // neither branch and heal stays 0.
            if (Modifiers == ModifierTypeEnum.HP)
            {
                // Example: PercentToHeal 0.05 and PercentGain 0.01 at level 1 give 0.05, so
                // TotMing 1000 heals 50.
                heal = Mathf.RoundToInt(unitEntity.TotMing * (PercentToHeal + PercentGain * (skillLvl - 1)));
            }
            else if (Modifiers == ModifierTypeEnum.REC)
            {
                heal = Mathf.RoundToInt(unitEntity.TotHuiFu * (PercentToHeal + PercentGain * (skillLvl - 1)));
            }
            unitEntity.RecoverHealth(unitEntity, this, heal);
        };
    }
}
