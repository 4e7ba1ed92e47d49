/*
 * Gives every teammate a three-turn shield that absorbs damage, sized from the caster's REC.
 * Activate starts a fixed-update coroutine that blocks input, sends the caster's aura to all
 * allies and waits for that tween. It then adds or refreshes a ManaShieldStatus on each teammate.
 * The skill deactivates right after the shields are placed, but input stays blocked until the
 * shield particle effect has run.
 */
using System.Collections;
using UnityEngine;

public class ManaShieldSS : SpecialSkillBase
{
    public PowerBoostEffect PowerBoostPrefab;
    public float BasePercent;
    public float PercentGainPerLvl = 10f;

    /// <summary>
    /// A single amount is computed per activation and shared by all teammates.
    /// </summary>
    private int _shieldAmt;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Creates a shield around each teammate which absorbs " + (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC in damage. Lasts 3 turns.";
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

        _auraEffect.TransferToAllAllyTween();

        float t = 0f;
        // Each step adds Time.fixedDeltaTime, so the wait counts fixed steps until 1.5 times the
        // transfer tween duration has passed.
        while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        _shieldAmt = Utility.FloatToInt(_unitEntity.TotHuiFu * (BasePercent + PercentGainPerLvl * (_skillLvl - 1)));
        float effectDuration = 0f;
        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                // An existing shield from this skill and caster is topped back up and its turns
                // are reset to 3, rather than a second shield being stacked.
                ManaShieldStatus status = units[i].StatusControl.Find<ManaShieldStatus>(name, _unitEntity);
                if (status != null)
                {
                    status.ResetAmt(_shieldAmt);
                    status.Name = name;
                    status.OriginatorElement = _unitEntity.AssignedUnitData.Elem;
                    status.Remaining = 3;
                    status.Duration = 3;
                }
                else
                {
                    ManaShieldStatus manaShield = new ManaShieldStatus();
                    manaShield.Name = name;
                    manaShield.ShieldAmt = _shieldAmt;
                    manaShield.OriginatorElement = _unitEntity.AssignedUnitData.Elem;
                    manaShield.Duration = 3;

                    units[i].StatusControl.Add(manaShield, _unitEntity);
                }

                // Only WanJiaQiu units get the visual. effectDuration keeps the length of the last
                // one played and stays 0 if there is none, which gives a single wait step.
                WanJiaQiu userUnit = units[i] as WanJiaQiu;
                if (userUnit != null)
                {
                    GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, units[i].transform.position, Quaternion.identity);
                    PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
                    effectGO.transform.parent = units[i].transform;
                    effect.Play(units[i], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
                    effectDuration = effect.AuraParticleSys.duration;
                }
            }
        }
        Deactivate();

        t = 0f;
        while (t <= effectDuration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
