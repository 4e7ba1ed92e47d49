/// <summary>
/// Adds, at set-up, one DefenseBoostStatus to the owner, with the owner as its source and duration
/// -1. Its AddedDmgReductionMult is BasePercentBonus plus PercentGainPerLvl per level above 1; with
/// the defaults, level 3 gives 10 + 1 * 2 = 12.
/// </summary>
public class BossGuardianPS : PassiveSkillBase
{
    public float BasePercentBonus = 10.0f;
    public float PercentGainPerLvl = 1.0f;
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Creates a status on self that reduces {0} of damage taken.",
            (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));

    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        DefenseBoostStatus armourStatus = new DefenseBoostStatus { Name = name };
        armourStatus.AddedDmgReductionMult = BasePercentBonus + PercentGainPerLvl * (skillLvl - 1);
        armourStatus.Duration = -1;
        unitEntity.StatusControl.Add(armourStatus, _unitEntity);
    }
}
