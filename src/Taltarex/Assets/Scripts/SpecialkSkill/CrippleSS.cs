/*
 * Lowers the chosen modifiers on the nearest enemy by a level-scaled percent for a number of
 * turns. The coroutine picks the enemy, blocks input, tweens the aura to it, applies the negative
 * status, plays a hit sound, shake and optional particle effect, then deactivates and restores
 * input. With no living enemy it ends before input is disabled.
 */
using UnityEngine;
using System.Collections;

public class CrippleSS : SpecialSkillBase
{
    public float BasePercentBonus = 0.1f;
    /// <summary>
    /// Level formula, e.g. 0.1 + 0.1 * (2 - 1) gives a 20% reduction at level 2.
    /// </summary>
    public float PercentGainPerLvl = 0.1f;
    public int Duration = 1;
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public ParticleAnimationEffect PowerNerfEffect;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Reduce nearest enemy's " + ModifierTypeHelper.ToString(Modifiers) + " by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
            + " for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }

    public override void Activate()
    {
        base.Activate();

        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        UnitEntity enemyTarget = null;
        // Infinite start lets the first non-null enemy become the candidate.
        float enemyTargetDistSqr = float.PositiveInfinity;

        var enemyUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        for (var i = 0; i < enemyUnits.Length; ++i)
        {
            if (enemyUnits[i] != null)
            {
                // Ranks enemies by squared centre distance minus squared radius, e.g. centre
                // distance 10 and radius 4 give 100 - 16 = 84.
                float distSqr = (_unitEntity.transform.position - enemyUnits[i].transform.position).sqrMagnitude - (enemyUnits[i].Radius * enemyUnits[i].Radius);
                if (distSqr < enemyTargetDistSqr)
                {
                    enemyTarget = enemyUnits[i];
                    enemyTargetDistSqr = distSqr;
                }
            }
        }

        if (enemyTarget == null)
            yield break;

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        _auraEffect.TransferToUnitTween(enemyTarget);

        var timer = 0f;
        while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }

        // The percent is negated, so the same helper lowers the stats instead of raising them.
        ModifierTypeHelper.SetStatusOnTarget(enemyTarget, Modifiers, _unitEntity, name, -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)), Duration);
        tk2dUIAudioManager.Instance.Play(SolvaraMonoSingleton<UIToastController>.Instance.GetHitSfx);
        enemyTarget.AnimateShake();

        if (PowerNerfEffect != null)
        {
            var psEffect = ObjectPoolManager.InstantiateGO(PowerNerfEffect.gameObject).GetComponent<ParticleAnimationEffect>();
            psEffect.transform.parent = enemyTarget.transform;
            // The effect is parented to the enemy and offset by -1 on the local Z axis.
            psEffect.transform.localPosition = new Vector3(0f, 0f, -1f);
            psEffect.Activate();
        }

        // Deactivate runs only after the status and effects are applied.
        Deactivate();

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
