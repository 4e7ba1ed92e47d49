/*
 * Gives a WanJiaQiu unit a chance, growing with skill level, to fire its support skill again
 * whenever one of its strike attacks lands, with a CRITICAL MASS toast; other unit types get no
 * effect.
 */
using UnityEngine;

/* CriticalMassPS: x% of n% to activate User SS if hit lands. */
public class CriticalMassPS : PassiveSkillBase
{
  public float PercentageChance;
  public float ChanceGain;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "This unit's support skill has a " + (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") +
           " chance of activating after a strike attack.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    // Seeded from the unit index plus the game's random seed, so each unit draws from its own
    // seeded stream of rolls.
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    var userUnit = unitEntity as WanJiaQiu;
    if (userUnit == null) return;
    userUnit.AfterStrikeHit += a =>
    {
      // The chance grows linearly from level 1: with PercentageChance 0.1 and ChanceGain 0.02,
      // level 3 rolls against 0.14.
      if (_random.Range(0f, 1f) < PercentageChance + ChanceGain * (skillLvl - 1))
      {
        userUnit.IsFriendshipSkillActivated = false;
        userUnit.ActivateFriendSkill(_unitEntity);
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "CRITICAL MASS",
          SolvaraColor.ElementColor1[
            (int) unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[
            (int) unitEntity.AssignedUnitData.Elem], 0.7f);
      }
    };
  }
}
