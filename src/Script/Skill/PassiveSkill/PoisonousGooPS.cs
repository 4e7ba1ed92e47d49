/*
 * Gives support-skill projectiles spawned by this unit a level-scaled chance to poison the damaged
 * target for Duration turns, refreshing this skill's own poison instead of adding a second one.
 * Init subscribes to projectile initialisation on the player unit's support skill or on each creep
 * support skill. Every projectile is tracked and gets the poison handler plus a clean-up handler
 * that detaches both. IsActive stays true while any tracked projectile is active.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PoisonousGooPS : PassiveSkillBase
{
    public float PercentChance = 10;
    public float PercentGainPerLvl = 1;
    public int Duration = 2;
    
	private UnityRandom _random;
	private Job _removeDelegates;
    private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        
        return "Support skill hits have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to inflict the 'Poison' status for " + Duration + (Duration > 1 ? " turns.": " turn.");
    }

    public override bool IsActive
    {
        get 
        {
            // Reports whether any tracked projectile is still active, and clears the list once
            // none are.
            for (int i = 0; i < _curEntities.Count; i++)
            {
                if (_curEntities[i].gameObject.activeSelf)
                    return true;
            }
            _curEntities.Clear();
            return false;
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        
        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        if(userUnit != null)
        {
            // Only projectiles initialised after Init are tracked and wired.
            userUnit.FSSkill.OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
            {
                _curEntities.Add(obj);
                obj.AfterFSDamageTarget += ChanceToPoison;
                obj.OnCleanUp += EntityCleanUp;
            };
        }
        else
        {
            CreepUnit creepUnit = unitEntity as CreepUnit;
            for(int i = 0; i < creepUnit.FSSkills.Length; i++)
            {
                creepUnit.FSSkills[i].OnInitialiseFSProjectile += (FriendshipSkillEntity obj) =>
                {
                    _curEntities.Add(obj);
                    obj.AfterFSDamageTarget += ChanceToPoison;
                    obj.OnCleanUp += EntityCleanUp;
                };
            }
        }
    }

    void ChanceToPoison(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
    {
        // The roll is drawn before the target check, so a hit with no target still advances
        // _random; the comparison is strict.
        if(_random.Range(0f, 1f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1) && dmgObj.Target != null)
        {
            // Matches only poison applied under this skill's name by this unit.
            PoisonStatus s = dmgObj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
            if (s == null)
            {
                PoisonStatus newS = new PoisonStatus();
                newS.Name = name;
                newS.Duration = Duration;
                // A new poison takes the element of the damage's originator.
                newS.OriginatorElem = dmgObj.Originator.AssignedUnitData.Elem;
                dmgObj.Target.StatusControl.Add(newS, _unitEntity);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.75f);
            }
            else
            {
                // The refresh toast appears only when the refresh adds turns: with Duration 2, a
                // poison at 1 remaining shows POISON and goes back to 2, while one at 2 is reset
                // silently.
                if (s.Remaining < Duration)
                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "POISON", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.75f);
                s.Remaining = Duration;
                s.Duration = Duration;
            }
        }
    }

    void EntityCleanUp(FriendshipSkillEntity fsEntity)
    {
        fsEntity.AfterFSDamageTarget -= ChanceToPoison;
        fsEntity.OnCleanUp -= EntityCleanUp;
    }
}
