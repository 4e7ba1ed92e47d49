/*
 * Raises the chosen stat modifiers on one unit for a number of turns and can also lower modifiers
 * on the caster, the active player unit or a random teammate. Activate hands a coroutine to the
 * fixed-update controller. The coroutine blocks input, plays an aura transfer when the caster is
 * not the active player unit, applies the buff and optional debuff through ModifierTypeHelper, and
 * attaches a pooled PowerBoostEffect to the target. It then calls Deactivate and waits out the
 * effect's particle duration before input returns. Init must run first, because the
 * random-teammate debuff uses the seeded _random. GetDescription uses the same level formula as
 * the coroutine.
 */
using UnityEngine;
using System.Collections;

public class BoostSS : SpecialSkillBase
{
    /// <summary>
    /// Buff percent at level 1; PercentGainPerLvl adds for each level above 1, e.g. 0.1 + 0.1 * (3
    /// - 1) = 0.3 at level 3, which the "#0.#%" format prints as "30%".
    /// </summary>
    public float BasePercentBonus = 0.1f;
    public float PercentGainPerLvl = 0.1f;
    /// <summary>
    /// Turns the buff lasts; text says "turns" only when above 1.
    /// </summary>
    public int BuffDuration = 1;
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum BuffModifiers;
    public PowerBoostEffect PowerBoostPrefab;
    public bool CastBuffOnSelf;
    public bool Debuff;
    [BitMask(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum DebuffModifiers;
    /// <summary>
    /// When true the debuff uses the negated buff percent for the skill level instead of
    /// BasePercentDebuff.
    /// </summary>
    public bool MatchBuffNDebuffPercent;
    public float BasePercentDebuff;
    public int DebuffDuration;
    public bool CastDebuffOnSelf;

    /// <summary>
    /// Seeded in Init from unit index plus setup seed, so the teammate picked for a debuff is
    /// repeatable for the same seed and unit.
    /// </summary>
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Creep text names the buff target "An ally" where the player text says "Active unit".
        if (creepVersion)
        {
            if (CastBuffOnSelf)
                return "This unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
                    + " for " + BuffDuration + (BuffDuration > 1 ? " turns." : " turn.")
                + (Debuff ? ((CastDebuffOnSelf ? " This" : " An ally") + " unit's " + ModifierTypeHelper.ToString(DebuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%"))
                            + " for " + DebuffDuration + (DebuffDuration > 1 ? " turns." : " turn.")) : string.Empty);
            else
                return "An ally's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
                    + " for " + BuffDuration + (BuffDuration > 1 ? " turns." : " turn.")
                + (Debuff ? ((CastDebuffOnSelf ? " This unit's" : " An ally's") + " " + ModifierTypeHelper.ToString(DebuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%"))
                            + " for " + DebuffDuration + (DebuffDuration > 1 ? " turns." : " turn.")) : string.Empty);
        }

        // Player text; when the debuff is not on the caster it is described as falling on the
        // active unit.
        if (CastBuffOnSelf)
            return "This unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
                + " for " + BuffDuration + (BuffDuration > 1 ? " turns." : " turn.")
            + (Debuff ? ((CastDebuffOnSelf ? " This" : " Active") + " unit's " + ModifierTypeHelper.ToString(DebuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%"))
                        + " for " + DebuffDuration + (DebuffDuration > 1 ? " turns." : " turn.")) : string.Empty);
        else
            return "Active unit's " + ModifierTypeHelper.ToString(BuffModifiers) + " is increased by " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
                + " for " + BuffDuration + (BuffDuration > 1 ? " turns." : " turn.")
            + (Debuff ? ((CastDebuffOnSelf ? " This" : " Active") + " unit's " + ModifierTypeHelper.ToString(DebuffModifiers) + " is reduced by " + (MatchBuffNDebuffPercent ? (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") : BasePercentDebuff.ToString("#0.#%"))
                        + " for " + DebuffDuration + (DebuffDuration > 1 ? " turns." : " turn.")) : string.Empty);
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate()
    {
        base.Activate();

        // Runs on the fixed-update controller, so the coroutine's timers add Time.fixedDeltaTime
        // per step.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        // Input stays off for the whole coroutine, including the final wait for the visual effect.
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        // The same target receives the buff and the PowerBoostEffect visual.
        var target = (CastBuffOnSelf ? _unitEntity : SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);

        var timer = 0f;
        // The aura tween only plays when the caster is not the active unit; the wait is 1.5 times
        // the tween duration, counted in fixed steps.
        if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
        {
            _auraEffect.TransferToUnitTween(target);

            timer = 0f;
            while (timer <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
            {
                yield return null;
                timer += Time.fixedDeltaTime;
            }
        }

        if (CastBuffOnSelf)
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, BuffModifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), BuffDuration);
        else
            ModifierTypeHelper.SetStatusOnTarget(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, BuffModifiers, _unitEntity, name, BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), BuffDuration);

        if (Debuff)
        {
            if (CastDebuffOnSelf)
                ModifierTypeHelper.SetStatusOnTarget(_unitEntity, DebuffModifiers, _unitEntity, name, MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff, DebuffDuration);
            else
            {
                // A WanJiaQiu caster debuffs the active player unit; any other caster debuffs one
                // non-null teammate chosen below.
                var userUnit = _unitEntity as WanJiaQiu;
                if (userUnit)
                    ModifierTypeHelper.SetStatusOnTarget(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit, DebuffModifiers, _unitEntity, name, MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff, DebuffDuration);
                else
                {
                    var teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

                    // The scan starts at a random slot and wraps with modulo, e.g. 4 slots and
                    // randomIdx 2 check 2, 3, 0, 1; the first non-null unit gets the debuff, and
                    // if every slot is null no debuff is applied.
                    var randomIdx = _random.Range(0, teamUnits.Length);

                    for (var i = 0; i < teamUnits.Length; ++i)
                    {
                        var idx = (i + randomIdx) % teamUnits.Length;

                        if (teamUnits[idx] != null)
                        {
                            ModifierTypeHelper.SetStatusOnTarget(teamUnits[idx], DebuffModifiers, _unitEntity, name, MatchBuffNDebuffPercent ? -(BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) : -BasePercentDebuff, DebuffDuration);
                            break;
                        }
                    }
                }
            }
        }

        // Pooled effect is placed at the target and parented to it so it follows the unit.
        var effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position, Quaternion.identity);
        var effect = effectGO.GetComponent<PowerBoostEffect>();
        effectGO.transform.parent = target.transform;
        // Colour is indexed by the caster's element, not the target's.
        effect.Play(target, SolvaraColor.ElementColor2[(byte)_unitEntity.AssignedUnitData.Elem]);

        // Duration is read here so the wait below can outlast Deactivate.
        var effectDuration = effect.AuraParticleSys.duration;

        // The skill ends before the visual finishes; only input re-enabling waits for the effect.
        Deactivate();

        timer = 0f;
        while (timer <= effectDuration)
        {
            yield return null;
            timer += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
