/*
 * Gives the unit a level-scaled chance, rolled on every incoming hit before damage is applied, to
 * zero both damage parts and show a MISS toast.
 */
using UnityEngine;

/* Ethereal: x% of avoiding any dmg. */
public class EtherealPS : PassiveSkillBase
{
  public float PercentageChance;
  public float ChanceGain;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") +
           " chance to avoid taking damage when hit by any attack.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

    unitEntity.BeforeTakingDamage += (obj) =>
    {
      if (_random.Range(0f, 1f) < (PercentageChance + ChanceGain * (skillLvl - 1)))
      {
        // Both parts are zeroed because a hit's damage is split across OriginalDmg and
        // AdditionalDmg.
        obj.OriginalDmg = 0;
        obj.AdditionalDmg = 0;
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "MISS",
            SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem),
            SolvaraColor.GetElementColor2(_unitEntity.AssignedUnitData.Elem), 0.8f);
      }
    };
  }
}
