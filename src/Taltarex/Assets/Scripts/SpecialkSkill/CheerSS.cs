/*
 * Sends a wave projectile from the caster that heals every teammate it touches by a share of the
 * caster's TotHuiFu and shows a healing visual on them. At activation it also boosts ATK and SPD
 * by a fixed percent, on the active player unit when the caster is a WanJiaQiu and otherwise on
 * the caster. Input is disabled at activation and comes back when the wave reports a null unit,
 * which also unsubscribes and ends the skill.
 */
using UnityEngine;

public class CheerSS : SpecialSkillBase
{
    public float BaseHealPercent;
    /// <summary>
    /// Stat boost percent; unlike the heal, it does not grow with skill level.
    /// </summary>
    public float PercentStatBoost;
    public float HealPercentGainPerLvl = 10f;
    public WaveProjectileEntity WaveProjectilePrefab;
    public HealingWaveEntity HealingWavePrefab;
    public int Duration = 2;

    /// <summary>
    /// Kept so the hit handler and Deactivate can unsubscribe from the same wave instance.
    /// </summary>
    private GameObject waveGO;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (creepVersion)
            return "Heal all teammates for " + (BaseHealPercent + HealPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC, and increases this unit's ATK and SPD by "
                + PercentStatBoost.ToString("#0.#%") + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
        return "Heal all teammates for " + (BaseHealPercent + HealPercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC, and increases active unit's ATK and SPD by "
            + PercentStatBoost.ToString("#0.#%") + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }

    public override void Activate()
    {
        base.Activate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        waveGO = ObjectPoolManager.InstantiateGO(WaveProjectilePrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
        var wave = waveGO.GetComponent<WaveProjectileEntity>();
        wave.WaveHitsUnit += HandleWaveHitsUnit;
        wave.Init(_unitEntity, 28f, 1.5f, true, null, 0f, false);

        var userUnit = _unitEntity as WanJiaQiu;
        if (userUnit)
        {
            ModifierTypeHelper.SetStatusOnTarget(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
            ModifierTypeHelper.SetStatusOnTarget(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
        }
        else
        {
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, name, PercentStatBoost, Duration);
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.SPD, _unitEntity, name, PercentStatBoost, Duration);
        }
    }

    public override void Deactivate()
    {
        base.Deactivate();

        waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
    }

    private void HandleWaveHitsUnit(UnitEntity unitAffected)
    {
        // A null unit marks the end of the wave; Deactivate unsubscribes again, and removing an
        // absent handler from a C# event has no effect.
        if (unitAffected == null)
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
            waveGO.GetComponent<WaveProjectileEntity>().WaveHitsUnit -= HandleWaveHitsUnit;
            Deactivate();
            return;
        }

        // Units on other teams are passed over without healing.
        if (unitAffected.TeamIndex != _unitEntity.TeamIndex)
            return;

        var healGO = ObjectPoolManager.InstantiateGO(HealingWavePrefab.gameObject, unitAffected.transform.position, Quaternion.identity);
        healGO.transform.parent = unitAffected.transform;
        var healWave = healGO.GetComponent<HealingWaveEntity>();

        // Heal amount, e.g. TotHuiFu 500 and a 0.2 percent give 100.
        var healAmount = Utility.FloatToInt(_unitEntity.TotHuiFu * (BaseHealPercent + HealPercentGainPerLvl * (_skillLvl - 1)));
        unitAffected.RecoverHealth(_unitEntity, this, healAmount);
        healWave.Init(unitAffected, SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_unitEntity.AssignedUnitData.Elem));
    }
}
