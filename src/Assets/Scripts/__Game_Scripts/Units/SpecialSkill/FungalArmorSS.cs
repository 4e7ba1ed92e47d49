/*
 * Grants the active player unit temporary immunity to negative statuses and a per-turn heal based
 * on the caster's REC. Activate starts a fixed-update coroutine that locks input, waits for the
 * aura to reach the active unit when needed, plays an element-coloured hit effect, adds or
 * refreshes ImmunityStatus and RejuvenationStatus, then deactivates and unlocks input.
 */
using System.Collections;
using UnityEngine;

public class FungalArmorSS : SpecialSkillBase
{
    public int TurnsOfImmunity = 2;
    public int TurnsOfHealing = 2;
    public PooledAnimationEffect GrassHitEffectPrefab;
    public float BasePercentageHeal;
    public float PercentGainPerLvl = 10;


    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit gains Fungal Armor, becoming immune to all negative status effects for " + TurnsOfImmunity + " turns and healing for " + (BasePercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC each turn, for " + TurnsOfHealing + " turns.";
    }

    public override void Activate()
    {
        base.Activate();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        float timePassed = 0;
        // The wait only happens when the aura has to travel; time is counted in fixed steps until
        // it passes 1.5 times the transfer duration.
        if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
        {
            _auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
            while (timePassed <= (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f))
            {
                yield return null;
                timePassed += Time.fixedDeltaTime;
            }
        }

        var hitFxGO = ObjectPoolManager.InstantiateGO(GrassHitEffectPrefab.gameObject, CoreGameManager.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
        var hitFx = hitFxGO.GetComponent<PooledAnimationEffect>();
        // Tints the pooled particle effect with the caster's element colour before activating it.
        hitFx.particleSystem.startColor = SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem);
        hitFx.Activate();

        // Looks for statuses this skill and caster already put on the unit, so casting again
        // resets their turns and does not stack them.
        var immuneStatus = CoreGameManager.Instance.CurActivePlayerUnit.StatusControl.Find<ImmunityStatus>(name, _unitEntity);
        if (immuneStatus == null)
        {
            immuneStatus = new ImmunityStatus();
            immuneStatus.Name = name;
            immuneStatus.Duration = TurnsOfImmunity;
            CoreGameManager.Instance.CurActivePlayerUnit.StatusControl.Add(immuneStatus, _unitEntity);
        }
        else
        {
            immuneStatus.Duration = TurnsOfImmunity;
            // Remaining is reset here by hand; a new status only has Duration set before Add.
            immuneStatus.Remaining = immuneStatus.Duration;
        }

        var status = CoreGameManager.Instance.CurActivePlayerUnit.StatusControl.Find<RejuvenationStatus>(name, _unitEntity);
        if (status == null)
        {
            status = new RejuvenationStatus();
            status.Name = name;
            // For example BasePercentageHeal 0.1 and PercentGainPerLvl 0.05 at level 3 give 0.2 of
            // REC each turn.
            status.RejuvenationPercent = BasePercentageHeal + PercentGainPerLvl * (_skillLvl - 1);
            status.Duration = TurnsOfHealing;
            status.StatModifier = ModifierTypeEnum.REC;
            // The flag is set together with REC as the stat modifier, matching the description's
            // heal from this unit's REC.
            status.useOriginatorStats = true;
            CoreGameManager.Instance.CurActivePlayerUnit.StatusControl.Add(status, _unitEntity);
        }
        else
        {
            // A recast also updates the heal ratio, so a change in skill level is picked up.
            status.RejuvenationPercent = BasePercentageHeal + PercentGainPerLvl * (_skillLvl - 1);
            status.Duration = TurnsOfHealing;
            status.Remaining = status.Duration;
        }

        Deactivate();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
