/*
 * Gives a player unit's strike hits a level-scaled chance to strip one positive, timed status from
 * the struck target. Init seeds a per-unit random generator and subscribes a handler to the unit's
 * AfterStrikeHit event. On each hit the handler rolls, scans the target's status list from a
 * random offset, and removes the first qualifying status, showing toasts for the removal and the
 * trigger.
 */
using UnityEngine;

public class NullifyingTouchPS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    private UnityRandom _random = null;

    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        // The chance grows linearly from level 1, and the "#0.#%" format multiplies by 100: a 0.2
        // base with 0.05 gain per level reads "30%" at level 3.
        return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to remove a random positive status on an enemy upon striking.";
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        // Seeded by unit index plus the setup seed, so each unit draws from its own sequence.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        // Non-player units log an error and get no handler, so the skill does nothing for them.
        if (userUnit == null)
        {
            Debug.LogError ("NullifyingTouchPS is User unit only skill");
            return;
        }

        userUnit.AfterStrikeHit += (DamageObject dmgObj) => 
        {
	        if(dmgObj.Target == null) return;
            if(_random.Range(0f, 1f) < PercentageChance + ChanceGain * (skillLvl - 1))
            {
                // Starting at a random index and wrapping with modulo visits every status exactly
                // once; with 4 statuses and a start of 2 the order is 2, 3, 0, 1.
                var statusIdx = _random.Range(0, dmgObj.Target.StatusControl.Statuses.Count);
                for (var i = 0; i < dmgObj.Target.StatusControl.Statuses.Count; i++)
                {
                    var idx = (i + statusIdx) % dmgObj.Target.StatusControl.Statuses.Count;
                    // Statuses whose Duration is -1 are never removed, even when positive.
                    if (dmgObj.Target.StatusControl.Statuses[idx].BuffType == StatusData.BuffTypeEnum.Positive &&
                        dmgObj.Target.StatusControl.Statuses[idx].Duration != -1)
                    {
                        Vector3 toastWorldPos = dmgObj.Target.transform.position;
                        // The jitter draws from Unity's global generator rather than _random, so
                        // it doesn't shift the seeded rolls.
                        toastWorldPos.x += UnityEngine.Random.Range(-60f, 60f);
                        toastWorldPos.y += UnityEngine.Random.Range(-60f, 60f);
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(toastWorldPos, "-" + dmgObj.Target.StatusControl.Statuses[idx].ShortForm, SolvaraColor.Green, SolvaraColor.Green, 0.8f);
                        // Removal changes the list being scanned, so the loop stops right after it
                        // and at most one status goes per hit.
                        dmgObj.Target.StatusControl.Remove(dmgObj.Target.StatusControl.Statuses[idx]);
                        break;
                    }
                }
                // This toast shows on every successful roll, even when no status qualified for
                // removal.
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "TOUCH", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
            };
        };
    }
}
