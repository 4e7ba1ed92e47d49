/*
 * Stops healing on every enemy by giving each one a FesterStatus whose length grows every second
 * level. The coroutine blocks input and plays a slash effect at a fixed position with a text
 * toast. At half the particle duration it plays a hit sound and applies the status, then
 * deactivates and restores input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MassFesterSS : SpecialSkillBase
{
    public ParticleAnimationEffect FesterSlashEffect;
    public int BaseFesterTurns = 1;
    public float GainPerLvl = .5f;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Turn count: odd levels use (level - 1) * GainPerLvl and even levels use level *
        // GainPerLvl. With the defaults 1 and 0.5, levels 1, 2, 3 and 4 give 1, 2, 2 and 3 turns.
        return "All enemies are prevented from healing for " + (BaseFesterTurns + Utility.FloatToInt(skillLvl % 2 == 1 ? (skillLvl - 1) * GainPerLvl : skillLvl * GainPerLvl)) + " turns.";
    }

    public override void Activate()
    {
        base.Activate();
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
    }

    private IEnumerator ActivationCoroutine()
    {
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
        float t = 0f;
        // Fixed world x and y; z is the caster's z minus one.
        Vector3 instantiatePos = new Vector3(550f, 930f, _unitEntity.transform.position.z - 1f);
        GameObject effectGO = ObjectPoolManager.InstantiateGO(FesterSlashEffect.gameObject, instantiatePos, Quaternion.identity);
        ParticleAnimationEffect effect = effectGO.GetComponent<ParticleAnimationEffect>();
        effect.Activate();
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "MASS FESTER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);

        float effectDuration = effect.ParticleSys.duration;
        while (t <= effectDuration / 2f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        tk2dUIAudioManager.Instance.Play(SolvaraMonoSingleton<UIToastController>.Instance.GetHitSfx);
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
        for (int j = 0; j < units.Length; j++)
        {
            if (units[j] != null)
            {
                // Searched with a null name and a null originator, unlike the lookups in the other
                // skills, which pass this skill's name and caster.
                FesterStatus status = units[j].StatusControl.Find<FesterStatus>(null, null);
                if (status == null)
                {
                    status = new FesterStatus();
                    status.Name = name;
                    status.Duration = BaseFesterTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * GainPerLvl : _skillLvl * GainPerLvl);
                    units[j].StatusControl.Add(status, _unitEntity);
                }
                else if (status.Remaining <= 1)
                {
                    // An existing fester is renewed only when one turn or less remains. A longer
                    // one is left untouched, so casting never shortens it.
                    status.Remaining = BaseFesterTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * GainPerLvl : _skillLvl * GainPerLvl);
                    status.Duration = BaseFesterTurns + Utility.FloatToInt(_skillLvl % 2 == 1 ? (_skillLvl - 1) * GainPerLvl : _skillLvl * GainPerLvl);
                    status.Name = name;
                }

                units[j].AnimateShake();
            }
        }
        Deactivate();
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
    }
}
