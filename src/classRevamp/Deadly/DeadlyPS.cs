/*
 * On each outgoing hit, rolls a level-scaled chance and, on success, adds a fixed share of the
 * hit's original damage as additional damage before the hit is applied, then shows a DEADLY toast.
 */
using UnityEngine;

/* Deadly: 20% chance to 20% dmg on attacks */
public class DeadlyPS : PassiveSkillBase
{
  public float PercentChance = 20;
  public float ChanceGain = 3;
  public float AdditionalDamagePercent = 0.2f;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (PercentChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance for unit to deal " +
           AdditionalDamagePercent.ToString("#0.#%") + " more damage when attacking.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
    // The handler is attached before damage is dealt, so the added amount becomes part of the same
    // hit.
    unitEntity.BeforeDamageTarget += obj =>
    {
      if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1))
      {
        // The bonus is computed from OriginalDmg only and turned into an int by
        // Utility.FloatToInt; for example, 0.2 of 47 is 9.4 before that conversion.
        obj.AdditionalDmg += Utility.FloatToInt(AdditionalDamagePercent * obj.OriginalDmg);
        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "DEADLY",
          SolvaraColor.ElementColor1[
            (int) _unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[
            (int) _unitEntity.AssignedUnitData.Elem], 0.7f);
      }
    };
  }
}
