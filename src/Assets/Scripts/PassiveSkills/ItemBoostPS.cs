/*
 * Adds a level-scaled bonus to the Boost of each deposit activated by any unit on the owner's
 * team, with one handler hooked per teammate at Init.
 */
using UnityEngine;

public class ItemBoostPS : PassiveSkillBase
{
    public float BoostPercentage;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Item effects boosted to " + (BoostPercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + ".";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        UnitEntity[] userUnits = CoreGameManager.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);

        for (int i = 0; i < userUnits.Length; i++)
        {
            if (userUnits[i] == null)
            {
                continue;
            }

            userUnits[i].BeforeActivateDeposit += (DepositEntity obj) =>
            {
                // The bonus is added rather than assigned, so it stacks with other boosts.
                // Example: 0.1 base plus 0.05 per level at level 2 adds 0.15.
                obj.Boost += BoostPercentage + PercentGainPerLvl * (skillLvl - 1);
            };
        }
    }
}
