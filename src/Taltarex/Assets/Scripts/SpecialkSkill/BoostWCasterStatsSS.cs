/*
 * Gives the active player unit a bonus based on the caster's own stats for a number of turns.
 * Activate queues a coroutine that blocks input, tweens the aura to the active unit when the
 * caster is someone else, applies the status, attaches a pooled PowerBoostEffect, calls Deactivate
 * and re-enables input after the effect's particle duration.
 */
using UnityEngine;
using System.Collections;

public class BoostWCasterStatsSS : SpecialSkillBase
{
    /// <summary>
    /// Level 1 percent; PercentGainPerLvl adds per level above 1, e.g. 0.1 + 0.1 * (2 - 1) = 20%.
    /// </summary>
    public float BasePercentBonus = 0.1f;
    public float PercentGainPerLvl = 0.1f;
    public int Duration = 1;
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public PowerBoostEffect PowerBoostPrefab;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Active unit gains " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's " + ModifierTypeHelper.ToString(Modifiers)
            + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }

    public override void Activate()
    {
        base.Activate();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
        {
            _auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);

            // Waits in scaled seconds through WaitForSeconds, unlike the fixed-step timers in the
            // other skills here.
            yield return new WaitForSeconds(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f);
        }

        var effectDuration = 0f;

        // The percent is applied against the caster's stats, matching the "of this unit's" wording
        // in the description.
        ModifierTypeHelper.SetStatusOnTargetUsingCasterStats(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, Modifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), Duration);

        var effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform.position, Quaternion.identity);
        var effect = effectGO.GetComponent<PowerBoostEffect>();
        effectGO.transform.parent = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.transform;
        effect.Play(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, SolvaraColor.ElementColor2[(byte)_unitEntity.AssignedUnitData.Elem]);

        effectDuration = effect.AuraParticleSys.duration;

        // Deactivate runs before the effect wait, so the skill ends while the visual still plays
        // and input stays blocked.
        Deactivate();

        yield return new WaitForSeconds(effectDuration);

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
