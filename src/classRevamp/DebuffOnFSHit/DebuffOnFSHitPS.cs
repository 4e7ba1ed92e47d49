/*
 * Gives support-skill projectiles a level-scaled chance to lower a chosen set of stats on the
 * enemy they finish hitting, for a set number of turns. Init hooks the creation of support-skill
 * projectiles: the single FSSkill of a WanJiaQiu, or otherwise every FSSkill of the unit cast as a
 * CreepUnit. Each new projectile is recorded in _curEntities and receives the hit and cleanup
 * handlers, and the cleanup handler detaches both again. IsActive reports whether any recorded
 * projectile is still active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/* Debuff On FS Hit: x% of 1 debuff (n% and x turns). */
public class DebuffOnFSHitPS : PassiveSkillBase
{
  public float PercentChance = 10;
  public float PercentGainPerLvl = 1;
  public float ModifierPercent = 0.1f;
  public int NumTurns = 2;
  [BitMask(typeof(ModifierTypeEnum))] public ModifierTypeEnum Modifiers;

  /// <summary>
  /// This flag only changes the description wording and whether a SMOG toast appears on success.
  /// </summary>
  public bool IsDragonFS;

  private UnityRandom _random;
  private List<FriendshipSkillEntity> _curEntities = new List<FriendshipSkillEntity>();

  private Job _removeDelegates;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    if (IsDragonFS)
      return "Breath attacks have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to reduce enemies' " +
             ModifierTypeHelper.ToString(Modifiers) + " by " + ModifierPercent.ToString("0.0#%") + " for " + NumTurns +
             (NumTurns > 1 ? " turns." : " turn.");
    return "Support skill attacks have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to reduce enemies' " +
           ModifierTypeHelper.ToString(Modifiers) + " by " + ModifierPercent.ToString("0.0#%") + " for " + NumTurns +
           (NumTurns > 1 ? " turns." : " turn.");
  }

  /// <summary>
  /// Returns true while any recorded projectile GameObject is still active. Once none are active,
  /// it empties the list so finished projectiles are no longer held.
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
        
        obj.AfterFSDamageTarget += ChanceToWeakenAtk;
        obj.OnCleanUp += EntityCleanUp;
      };
    }
    else
    {
      // Any unit that is not a WanJiaQiu is treated as a CreepUnit here.
      var creepUnit = unitEntity as CreepUnit;
      for (int i = 0; i < creepUnit.FSSkills.Length; i++)
      {
        creepUnit.FSSkills[i].OnInitialiseFSProjectile += delegate(FriendshipSkillEntity obj)
        {
          _curEntities.Add(obj);
          
          obj.AfterFSDamageTarget += ChanceToWeakenAtk;
          obj.OnCleanUp += EntityCleanUp;
        };
      }
    }
  }

  private void ChanceToWeakenAtk(FriendshipSkillEntity fsEntity, DamageObject dmgObj, bool lastHit)
  {
    // Only the final hit of a projectile can apply the debuff.
    if (!lastHit)
      return;
    if (dmgObj.Target == null)
      return;

    // Returns when the chance is below the roll, so the debuff applies when the roll is at most
    // the chance. It reads the stored _skillLvl because this is a method, not a closure over
    // Init's argument.
    if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f))
      return;
    
    // ModifierPercent is passed negated, so the listed stats are lowered for NumTurns turns.
    ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, Modifiers, _unitEntity, name, -ModifierPercent, NumTurns);

    if (IsDragonFS)
    {
      SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos,
          "SMOG", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
          SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
    }
  }

  private void EntityCleanUp(FriendshipSkillEntity fsEntity)
  {
    fsEntity.AfterFSDamageTarget -= ChanceToWeakenAtk;
    fsEntity.OnCleanUp -= EntityCleanUp;
  }
}
