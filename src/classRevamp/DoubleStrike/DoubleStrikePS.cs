/*
 * After each landed strike, rolls a level-scaled chance to hit the same target again at the same
 * world position with a new strike damage object, then shows a red DOUBLE STRIKE toast.
 */
using System;
using UnityEngine;

public class DoubleStrikePS : PassiveSkillBase
{
  public float PercentChance = 20;
  public float ChanceGain = 3;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (PercentChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") +
           " chance of landing a successive hit when striking an enemy.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    unitEntity.AfterStrikeHit += (obj) =>
    {
      if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1))
      {
        // A new damage object is built from the attacker instead of reusing the landed hit's
        // object, so the second hit's damage is produced separately.
        var dmgObj = unitEntity.CreateDamageObj(obj.Target, obj.WorldPos, 1.0f, DamageType.Strike);
        obj.Target.TakeDamage(dmgObj);
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos,
            "DOUBLE STRIKE", SolvaraColor.Red, SolvaraColor.Red, 0.75f);
      }
    };
  }
}
