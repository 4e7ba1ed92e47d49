/*
 * Grants a 'Mirror' status that gives a chance to reflect negative statuses. When the caster is a
 * WanJiaQiu, the target is the active player unit and input is blocked. Otherwise the caster's
 * team is treated as creeps and an ally is picked, preferring bosses, then higher TotMing, then HP
 * closest to two thirds. If the target is not the caster, the aura is first sent to it with a
 * transfer tween. The skill then adds or refreshes the status, plays a boost effect, waits for it
 * and deactivates.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MirrorShieldSS : SpecialSkillBase
{
    public PowerBoostEffect PowerBoostPrefab;
    public float PercentageChance;
    public float PercentChanceGainPerLvl;
    public int Duration = 1;

    /// <summary>
    /// creepVersion only changes the wording from 'Active unit' to 'An ally'.
    /// </summary>
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (creepVersion)
        {
            return "An ally gains 'Mirror' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", giving it a " + (PercentageChance + PercentChanceGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to mirror negative statuses back at its foe.";
        }
        return "Active unit gains 'Mirror' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", giving it a " + (PercentageChance + PercentChanceGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to mirror negative statuses back at its foe.";
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        float t = 0f;
        UnitEntity target = null;
        WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
        if (userUnit != null)
        {
            target = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        }
        else
        {
            UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
            List<UnitEntity> nonNullTargets = new List<UnitEntity>();
            // When the first boss is seen, the non-boss candidates gathered so far are cleared,
            // and only bosses are added after that.
            bool containsBoss = false;
            for (int i = 0; i < targets.Length; i++)
            {
                if (targets[i] == null)
                {
                    continue;
                }

                CreepUnit targetCreep = targets[i] as CreepUnit;
                if (targetCreep.IsBoss)
                {
                    if (!containsBoss)
                    {
                        nonNullTargets.Clear();
                    }
                    containsBoss = true;
                    nonNullTargets.Add(targetCreep);
                }
                else if (!containsBoss)
                {
                    nonNullTargets.Add(targetCreep);
                }
            }

            // Highest TotMing comes first; ties go to the unit whose CurHp/TotMing is nearest
            // 0.67. Example: with equal TotMing of 1000 and CurHp of 700 and 300, the distances
            // are 0.03 and 0.37, so the 700 unit wins.
            nonNullTargets.Sort((x, y) => {
                int comparison = (y.TotMing).CompareTo(x.TotMing);
                if (comparison != 0)
                    return comparison;

                return Mathf.Abs((float) x.CurHp / x.TotMing - 0.67f).CompareTo(Mathf.Abs((float)y.CurHp / y.TotMing - 0.67f));
            });

            if (nonNullTargets.Count > 0)
            {
                target = nonNullTargets[0];
            }
        }

        // With no candidate the coroutine ends here without adding a status.
        if (target == null)
        {
            yield break;
        }

        // A unit casting on itself skips the aura transfer and its wait.
        if (target != _unitEntity)
        {
            _auraEffect.TransferToUnitTween(target);

            t = 0f;
            while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }
        MirrorStatus status = target.StatusControl.Find<MirrorStatus>(name, _unitEntity);
        if (status == null)
        {
            status = new MirrorStatus();
            status.Name = name;
            float percent = PercentageChance + PercentChanceGainPerLvl * (_skillLvl - 1);
            status.ReflectChance = percent;
            status.Duration = Duration;
            target.StatusControl.Add(status, _unitEntity);
        }
        else
        {
            // A repeat cast resets the turns but keeps the earlier ReflectChance.
            status.Duration = Duration;
            status.Remaining = Duration;
        }

        GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, target.transform.position, Quaternion.identity);
        PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();
        effectGO.transform.parent = target.transform;
        effect.Play(target, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
        float effectDuration = effect.AuraParticleSys.duration;

        t = 0f;
        while (t <= effectDuration)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        Deactivate();

        // Input is handed back only on the player-unit path, which is the only path that took it.
        if (userUnit != null)
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }
    }
}
