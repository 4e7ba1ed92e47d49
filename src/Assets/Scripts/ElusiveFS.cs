/*
 * Gives a creep a level-scaled chance to flee whenever this skill fires, using a random stream
 * seeded per unit and per match. Activate rolls the chance and queues either the escape coroutine
 * or a short "stay" coroutine, then sets this skill's own cooldown slot on the creep to 1. The
 * escape coroutine waits until none of the creep's other friendship skills is active, shows
 * toasts, plays the sound and calls Escape. The stay coroutine shows the skill name, waits 0.7 s
 * and then shows "STAY". _active is cleared on the stay path and on the early null exits.
 */
using System.Collections;
using UnityEngine;
using System;

public class ElusiveFS : FriendshipSkillBase
{
	/// <summary>
	/// Chance at level 1; each level adds ChanceGain, so the defaults at level 3 give 0.5 + 0.1 * 2
	/// = 0.7, shown as "70%".
	/// </summary>
	public float PercentChance = 0.5f;
	public float ChanceGain = 0.1f;
    private bool _active;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to run away. Cooldown reduces to 1 after first activation.";
    }

    public override bool IsActive
    {
        get { return _active; }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        // Seeded from the unit index plus the match seed, so the same setup reproduces the same
        // rolls.
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    }

    public override void Activate()
    {
        // A dead unit neither rolls nor changes its cooldown.
        if (_unitEntity.CurHp <= 0) return;

        _active = true;

        if (_random.Range(0, 1f) < PercentChance + ChanceGain * (_skillLvl - 1))
        {
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(WaitForEscapeFixedCoroutine());
        }
        else
        {
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(WaitForFixedTimeInactiveCoroutine(0.7f));
        }

        // Requires the caster to be a CreepUnit, whose FSSkills and AttackSkillsCooldown arrays
        // share the same indices.
        var creep = _unitEntity as CreepUnit;
        for (int i = 0; i < creep.FSSkills.Length; i++)
        {
            if (creep.FSSkills[i] == this)
            {
                creep.AttackSkillsCooldown[i] = 1;
                break;
            }
        }
    }

    private IEnumerator WaitForFixedTimeInactiveCoroutine(float time)
    {
        if(_unitEntity == null)
        {
            _active = false;
            yield break;
        }
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, name.ToUpper(), SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
        var tt = 0f;
        // Keeps the skill active for the given fixed time before the "STAY" toast.
        while (tt < time) 
        { 
            yield return null;
            tt += Time.fixedDeltaTime;
        }
        _active = false;
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "STAY", SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
    }

    private IEnumerator WaitForEscapeFixedCoroutine()
    {
        if(_unitEntity == null)
        {
            _active = false;
            yield break;
        }
        var creep = _unitEntity as CreepUnit;

        bool isReady = false;

        //do not escape while other friendship skills are active
        while (!isReady)
        {
            yield return null;
            for (int i = 0; i < creep.FSSkills.Length;i++)
            {
                if(creep.FSSkills[i] != this && creep.FSSkills[i].IsActive)
                {
                    break;
                }
                if(i == creep.FSSkills.Length - 1)
                {
                    isReady = true;
                }
            }
        }

        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, name.ToUpper(), SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
        var t = 0f;
        while (t< 0.7f)
        {
            yield return null;
            t += Time.fixedDeltaTime;
        }

        // Checked again because the unit may have been destroyed during the 0.7 s wait.
        if(_unitEntity == null)
        {
            _active = false;
            yield break;
        }

        if(ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "ESCAPE", SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);

        creep.Escape();
    }
}
