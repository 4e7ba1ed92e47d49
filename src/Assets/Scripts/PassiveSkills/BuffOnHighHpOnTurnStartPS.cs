/// <summary>
/// Applies the level-scaled stat status at set-up without checking HP. After each of the owner's
/// turn updates, it compares CurHp / TotMing with the threshold: above it the status is set again,
/// otherwise it is removed by name. Both threshold and bonus grow with level. With
/// PercentHpToActivate 0.5 and PercentToActivateGain 0.05, level 3 needs more than 0.6, so 600 of
/// 1000 HP removes the buff.
/// </summary>
public class BuffOnHighHpOnTurnStartPS: PassiveSkillBase
{
    public float PercentHpToActivate;
    public float PercentToActivateGain;
    [BitMaskAttribute(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float BasePercentBonus;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return
            string.Format("{0} is increased by {1} while its HP is above {2}.",
                ModifierTypeHelper.ToString(Modifiers),
                (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"),
                (PercentHpToActivate + PercentToActivateGain * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        ModifierTypeHelper.SetStatusOnTarget(unitEntity, Modifiers, unitEntity, name,
            BasePercentBonus + PercentGainPerLvl*(_skillLvl - 1), -1);

        unitEntity.AfterUpdateNewTurn += (() =>
        {
            if (unitEntity == null) return;

            // The float cast makes the ratio fractional, and the test is strict, so a ratio
            // exactly at the threshold counts as low.
            if ((unitEntity.CurHp/(float)unitEntity.TotMing) > (PercentHpToActivate + PercentToActivateGain * (skillLvl - 1)))
            {
                ModifierTypeHelper.SetStatusOnTarget(unitEntity, Modifiers, unitEntity, name,
                    BasePercentBonus + PercentGainPerLvl*(_skillLvl - 1), -1);
            }
            else
            {
                ModifierTypeHelper.RemoveStatusOnTarget(unitEntity, Modifiers, unitEntity, name);
            }
        });

    }
}
