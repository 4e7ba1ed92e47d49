/*
 * Extends positive statuses on every teammate and heals the caster from the team's pooled recovery
 * stat. One pass over the team adds IncreasedDuration to each qualifying status and sums TotHuiFu
 * from teammates not under Fester; the sum is scaled by the level ratio and the caster recovers
 * that amount, then the skill deactivates.
 */
using UnityEngine;

public class EnergyManipulationSS : SpecialSkillBase
{
    public float BasePercentage = 10;
    public float PercentGainPerLvl = 1;
    public int IncreasedDuration = 1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of the team's REC will be restored as Health and the duration of positive buffs on all allies will be increased by " + IncreasedDuration + (IncreasedDuration > 1 ? " turns." : " turn.");
    }

    public override void Activate()
    {
        base.Activate();

        int totalHealAmount = 0;
        UnitEntity[] teammates = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < teammates.Length; i++)
        {
            if (teammates[i] != null)
            {
                for (int j = 0; j < teammates[i].StatusControl.Statuses.Count; j++)
                {
                    // Only named, positive statuses are extended; a Duration of -1 is left
                    // unchanged, so such statuses are never given extra turns.
                    if (teammates[i].StatusControl.Statuses[j] != null && teammates[i].StatusControl.Statuses[j].Name != null && teammates[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Positive && teammates[i].StatusControl.Statuses[j].Duration != -1)
                    {
                        teammates[i].StatusControl.Statuses[j].Duration += IncreasedDuration;
                    }
                }

                // A teammate with any Fester stack adds nothing to the pool, though its buffs are
                // still extended.
                if (teammates[i].StatusControl.Parameters.FesterStack <= 0)
                {
                    // For example teammates with TotHuiFu 300 and 250 plus a festered one with 400
                    // sum to 550, which at a 0.15 ratio gives 82.5 before rounding.
                    totalHealAmount += teammates[i].TotHuiFu;
                }
            }
        }

        totalHealAmount = Utility.FloatToInt(totalHealAmount * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
        // The pooled heal is applied to the caster only, not split among teammates.
        _unitEntity.RecoverHealth(_unitEntity, this, totalHealAmount);

        Deactivate();
    }
}
