/*
 * Listens to every damage the unit deals. For support-skill hits that have a target, it rolls a
 * level-scaled chance to lower the target's DEF modifier by DamageTakenIncrease for Duration
 * turns.
 */
using UnityEngine;

/* Fiery Hit: x% of n% to increase the dmg taken by enemies by c% for t1 turns */
public class FieryHitPS : PassiveSkillBase
{
  public float PercentChance = 10;
  public float PercentGainPerLvl = 1;
  public float DamageTakenIncrease = 0.1f;
  public int Duration = 2;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "Support skill attacks have a " + (PercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") +
           " chance to increase the damage taken by enemies by " + DamageTakenIncrease.ToString("#0.#%") + " for " +
           Duration + (Duration > 1 ? " turns." : " turn.");
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

    unitEntity.AfterDamageTarget += HandleAfterDamageTarget;
  }

  private void HandleAfterDamageTarget(DamageObject dmgObj)
  {
    if (dmgObj.Target == null || dmgObj.DamageType != DamageType.FS)
      return;

    // Returns when the chance is below the roll, so the effect applies when the roll is at most
    // the chance. It uses _skillLvl because this handler is a method, not a closure over Init's
    // level.
    if (PercentChance + PercentGainPerLvl * (_skillLvl - 1) < _random.Range(0f, 1f))
      return;

    ModifierTypeHelper.SetStatusOnTarget(dmgObj.Target, ModifierTypeEnum.DEF, _unitEntity, name,
        -DamageTakenIncrease, Duration);
  }
}
