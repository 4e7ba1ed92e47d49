/*
 * Removes negative statuses from the caster's team and grants random stat boosts for each status
 * removed. Init prepares a pool of wave effects and seeds a random generator from the unit index
 * plus the game's random seed, so the boost picks repeat for the same setup. Activate first plays
 * a wave on every teammate and schedules input to return after the wave animation. It then removes
 * negative statuses and applies boosts straight away, and calls Deactivate before the animation
 * ends.
 */
using System.Collections.Generic;
using UnityEngine;

public class JoyfulHymnSS : SpecialSkillBase
{
    public HealingWaveEntity HealingWavePrefab;
    public float BasePercentBoost;
    public float PercentGainPerLvl = 10f;
    public int Duration;

    /// <summary>
    /// Seeded in Init; it drives only the ATK/DEF and SPD/REC choices.
    /// </summary>
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Teammates are cured of all negative status ailments. If an ailment is removed from a teammate, its ATK|DEF and SPD|REC are boosted by " + (BasePercentBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " for " + Duration + " " + (Duration > 1 ? "turns" : "turn") + ".";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        // Pre-creates five pooled copies of the wave prefab so the InstantiateGO calls in Activate
        // can draw from the pool.
        ObjectPoolManager.CreatePool(HealingWavePrefab.gameObject, 5, false);
        _random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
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
                effect.Init(units[i]);
            }
        }
        // Only input waits for the animation; the skill itself is deactivated synchronously at the
        // end of Activate.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(HealingWaveEntity.AnimationDuration, () =>
        {
            SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        }));

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] != null)
            {
                // Walks the status list backwards because Remove shrinks it; a forward walk would
                // skip the entry after each removed one.
                for(int j = units[i].StatusControl.Statuses.Count - 1; j >= 0; j--)
                {
                    if (units[i].StatusControl.Statuses[j] != null && units[i].StatusControl.Statuses[j].Name != null && units[i].StatusControl.Statuses[j].BuffType == StatusData.BuffTypeEnum.Negative)
                    {
                        Vector3 toastWorldPos = units[i].transform.position;
                        // The toast is offset by up to 60 units on each axis using
                        // UnityEngine.Random rather than _random, so it does not advance the
                        // seeded sequence.
                        toastWorldPos.x += UnityEngine.Random.Range(-60f, 60f);
                        toastWorldPos.y += UnityEngine.Random.Range(-60f, 60f);
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(toastWorldPos, "-" + units[i].StatusControl.Statuses[j].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);

                        units[i].StatusControl.Remove(units[i].StatusControl.Statuses[j]);
                        // Two coin flips per removed ailment: first ATK or DEF, then SPD or REC,
                        // each boosted by the level-scaled percent for Duration turns. A teammate
                        // that loses two ailments gets two rounds of flips.
                        int ran = _random.Range(0, 2);
                        if (ran == 0)
                        {
                            ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.ATK, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                        }
                        else
                        {
                            ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.DEF, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                        }
                        ran = _random.Range(0, 2);
                        if (ran == 0)
                        {
                            ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.SPD, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                        }
                        else
                        {
                            ModifierTypeHelper.SetStatusOnTarget(units[i], ModifierTypeEnum.REC, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
                        }
                    }
                }
            }
        }

        Deactivate();
    }
}
