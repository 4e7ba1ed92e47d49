/*
 * Gives support-skill projectiles a level-scaled chance, rolled on every hit, to put a BleedStatus
 * on the struck enemy for Duration turns, with a red BLEED toast. Init hooks projectile creation
 * on a WanJiaQiu's FSSkill, or on each FSSkill of a CreepUnit. Each new projectile is recorded and
 * given the hit and cleanup handlers, and cleanup detaches both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FSCauseBleedPS : PassiveSkillBase
{
  public float PercentChance = 10;
  public float PercentGainPerLvl = 1;
  public int Duration = 2;

  private UnityRandom _random;

  private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

  private Job _removeDelegates;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    // At a chance of 1 or more, the percentage is left out of the text; for example, base 0.95
    // plus 0.05 at level 2 reads as a sure bleed.
    if ((PercentChance + PercentGainPerLvl * (skillLvl - 1)) >= 1)
      return "Support skill hits inflict 'Bleed' status on enemies for " + Duration + " turns.";
    return "Support skill hits have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
           " chance to inflict 'Bleed' status on enemies for " + Duration + " turns.";
  }

  /// <summary>
  /// Returns true while any recorded projectile is still active; otherwise it empties the list.
  /// </summary>
  public override bool IsActive
  {
    get
    {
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

    var userUnit = unitEntity as WanJiaQiu;

    if (userUnit != null)
    {
      userUnit.FSSkill.OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
      {
        _curEntities.Add(obj);
        
        obj.AfterFSDamageTarget += ChanceToBleed;
        obj.OnCleanUp += EntityCleanUp;
      };
    }
    else
    {
      var creepUnit = unitEntity as CreepUnit;

      for (int i = 0; i < creepUnit.FSSkills.Length; i++)
      {
        creepUnit.FSSkills[i].OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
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
    // The roll is drawn on every hit, not only the last, and it comes before the null-target
    // check.
    if (_random.Range(0f, 1f) < PercentChance + PercentGainPerLvl * (_skillLvl - 1))
    {
      if (dmgObj.Target != null)
      {
        // The status is keyed by skill name and source unit, so a repeat trigger restarts the
        // existing bleed at full Duration instead of adding a second one.
        var existingStatus = dmgObj.Target.StatusControl.Find<BleedStatus>(name, _unitEntity);
        if (existingStatus == null)
        {
          var bleedStatus = new BleedStatus();
          bleedStatus.Name = name;
          bleedStatus.Duration = Duration;
          bleedStatus.OriginatorElem = _unitEntity.AssignedUnitData.Elem;
          dmgObj.Target.StatusControl.Add(bleedStatus, _unitEntity);

        }
        else
        {
          existingStatus.Remaining = Duration;
          existingStatus.Duration = Duration;
        }
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "BLEED",
            SolvaraColor.Red, SolvaraColor.Red, 0.75f);
      }
    }
  }

  private void EntityCleanUp(FriendshipSkillEntity fsEntity)
  {
    fsEntity.AfterFSDamageTarget -= ChanceToBleed;
    fsEntity.OnCleanUp -= EntityCleanUp;
  }
}
