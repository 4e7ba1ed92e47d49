/*
 * Heals every teammate of the caster by a share of the caster's own REC (TotHuiFu) and plays a
 * healing wave effect on each of them. Activate blocks user input. For each non-null team slot it
 * heals the unit and attaches a pooled wave effect. A fixed-update coroutine then waits for the
 * wave animation to finish before it restores input and calls Deactivate.
 */
using UnityEngine;

public class HealingWaveSS : SpecialSkillBase
{
    public HealingWaveEntity HealingWavePrefab;
    public float BasePercentage;
    public float PercentGainPerLvl = 10f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Level scaling example: with BasePercentage 0.5 and a gain of 0.1, level 3 gives 0.7,
        // which the '#0.#%' format prints as '70%'.
        return "Heal each teammate for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                GameObject effectGO = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, units[i].transform.position, Quaternion.identity);
                effectGO.transform.parent = units[i].transform;
                HealingWaveEntity effect = effectGO.GetComponent<HealingWaveEntity>();
                // The amount comes from the caster's TotHuiFu, not the target's, so every teammate
                // is healed by the same amount.
                int amt = Utility.FloatToInt(_unitEntity.TotHuiFu * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
                units[i].RecoverHealth(_unitEntity, this, amt);
                effect.Init(units[i]);
            }
        }
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () =>
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
            Deactivate();
        }));
    }
}
