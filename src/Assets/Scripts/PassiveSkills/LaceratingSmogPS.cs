/*
 * Lets the owner's support-skill projectiles inflict or refresh Bleed on hit, with a seeded,
 * level-scaled chance. Init hooks projectile creation on the FS skill of a WanJiaQiu owner, or on
 * each FS skill of a creep owner. Every new FriendshipSkillEntity is tracked in _curEntities and
 * gets a damage handler, which its own OnCleanUp removes again. IsActive reports whether any
 * tracked projectile is still active.
 */
using UnityEngine;
using System.Collections.Generic;

public class LaceratingSmogPS : PassiveSkillBase
{
    private UnityRandom _random;
    private Job _removeDelegates;

    public float PercentChance = 10f;
    public float PercentGainPerLvl = 1f;
    public int NumTurns = 3;
    private readonly List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Support skill hits have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to inflict 'Bleed' status on enemies for " + NumTurns + ((NumTurns > 1) ? " turns." : " turn.");
    }

    /// <summary>
    /// True while any tracked projectile's GameObject is active. Once none is, the list is cleared
    /// so finished projectiles are no longer held.
    /// </summary>
    public override bool IsActive {
        get {
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                {
                    return true;
                }
            }
            _curEntities.Clear();
            return false;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu wanjiaqiu = unitEntity as WanJiaQiu;

        if (wanjiaqiu)
        {
            wanjiaqiu.FSSkill.OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
            {
                _curEntities.Add(obj);
                obj.AfterFSDamageTarget += ChanceToBleed;
                obj.OnCleanUp += EntityCleanUp;
            };
        }
        else
        {
            // Any owner that is not a WanJiaQiu must be a CreepUnit at this point.
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for (int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                creepUnit.FSSkills[i].OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
                {
                    _curEntities.Add(obj);
                    obj.AfterFSDamageTarget += ChanceToBleed;
                    obj.OnCleanUp += EntityCleanUp;
                };
            }
        }
    }

    private void ChanceToBleed(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        if (dmgObj.Target == null)
        {
            return;
        }

        // Skips the hit when the roll is above the chance. Example: 0.1 base and 0.01 per level at
        // level 3 succeed on rolls up to 0.12.
        if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f,1f))
        {
            return;
        }

        // Looking up an existing Bleed by this skill's name and owner lets repeated hits refresh
        // one status instead of adding new ones.
        BleedStatus status = dmgObj.Target.StatusControl.Find<BleedStatus>(this.name, _unitEntity);
        if (status == null)
        {
            status = new BleedStatus();
            status.Name = this.name;
            status.Duration = NumTurns;
            status.OriginatorElem = _unitEntity.AssignedUnitData.Elem;

            dmgObj.Target.StatusControl.Add(status, _unitEntity);
            UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "SMOG", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }
        else
        {
            // A refresh resets both Duration and Remaining to NumTurns and shows no toast.
            status.Duration = NumTurns;
            status.Remaining = status.Duration;
        }
    }

    private void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        fsEntity.AfterFSDamageTarget -= ChanceToBleed;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
