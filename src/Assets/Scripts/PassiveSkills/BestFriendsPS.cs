/// <summary>
/// Raises FSMultiplier on every non-null teammate present at set-up by BoostPercentage plus
/// PercentGainPerLvl per level above 1. With 0.2 and 0.05, level 3 adds 0.3.
/// </summary>
public class BestFriendsPS : PassiveSkillBase
{
    public float BoostPercentage;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Support skills activated by this unit have their effectiveness increased to {0}.",
            (BoostPercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);

        for (int i = 0; i < units.Length; i++)
        {
            if(units[i] == null) continue;

            // The amount is added, so several owners on one team stack their amounts on the same
            // multiplier.
            units[i].StatusControl.Parameters.FSMultiplier += BoostPercentage + PercentGainPerLvl * (skillLvl - 1);
        }
    }
}
