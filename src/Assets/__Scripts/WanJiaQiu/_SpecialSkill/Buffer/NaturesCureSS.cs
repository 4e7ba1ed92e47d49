/*
 * Heals every teammate by a share of that teammate's own REC and removes all of their negative
 * statuses. Activate blocks input, plays a healing wave on each filled team slot and schedules
 * input to return after the wave animation. It then removes the statuses and deactivates
 * immediately.
 */
using UnityEngine;

public class NaturesCureSS : SpecialSkillBase
{
    public HealingWaveEntity HealingWavePrefab;
    public float BasePercentage;
    public float PercentGainPerLvl = 10f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Heal all teammates for " + (BasePercentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of each unit's REC and cure all negative ailments.";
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
                // The heal scales from each unit's own TotHuiFu, so a teammate with higher REC
                // receives more.
                int amt = Utility.FloatToInt(units[i].TotHuiFu * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));
                units[i].RecoverHealth(_unitEntity, this, amt);
                effect.Init(units[i]);
            }
        }
        // Only input waits for the animation; healing and status removal are already done by then.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () =>
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                // Iterates backwards because Remove shortens the list; statuses with a null Name
                // are never removed.
                for(int j = units[i].StatusControl.Statuses.Count - 1; j >= 0; j--)
                {
                    if (units[i].StatusControl.Statuses[j] != null && units[i].StatusControl.Statuses[j].Name != null && units[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Negative)
                    {
                        Vector3 toastWorldPos = units[i].transform.position;
                        // The toast offset of up to 60 on each axis comes from UnityEngine.Random
                        // and is purely cosmetic.
                        toastWorldPos.x += UnityEngine.Random.Range(-60f, 60f);
                        toastWorldPos.y += UnityEngine.Random.Range(-60f, 60f);
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(toastWorldPos, "-" + units[i].StatusControl.Statuses[j].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
                        units[i].StatusControl.Remove(units[i].StatusControl.Statuses[j]);
                    }
                }
            }
        }

        Deactivate();
    }
}
