/*
 * Heals every teammate that shares the caster's element by a level-scaled share of the caster's
 * TotHuiFu, with a healing wave drawn on each healed unit. Activate pools the wave prefab, heals
 * and decorates each matching unit in one pass, and then deactivates.
 */
using UnityEngine;

public class ElementalHealingSS : SpecialSkillBase
{
    public HealingWaveEntity HealingWavePrefab;

    public float BasePercentage;
    public float PercentGainPerLvl = 10;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Heal each teammate of the same element for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override void Activate()
    {
        base.Activate();

        var targets = CoreGameManager.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

        // Pools ten waves ahead of time, since one is spawned for each matching teammate.
        ObjectPoolManager.CreatePool(HealingWavePrefab.gameObject, 10);

        for (int i = 0; i < targets.Length; i++)
        {
            // Null slots and teammates of a different element are skipped; they get neither a heal
            // nor a wave.
            if (targets[i] != null && targets[i].AssignedUnitData.Elem == _unitEntity.AssignedUnitData.Elem)
            {
                var waveGO = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, targets[i].transform.position, Quaternion.identity);
                waveGO.transform.parent = targets[i].transform;
                var healingWave = waveGO.GetComponent<HealingWaveEntity>();

                // The amount depends only on the caster's stat, so every matching teammate
                // receives the same heal; for example TotHuiFu 400 at a 0.2 ratio gives 80.
                var healAmount = Utility.FloatToInt(_unitEntity.TotHuiFu * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
                targets[i].RecoverHealth(_unitEntity, this, healAmount);

                // The wave is started after the heal has been applied to that unit.
                healingWave.Init(targets[i]);
            }
        }

        Deactivate();
    }
}
