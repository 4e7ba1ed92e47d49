using System.Collections.Generic;
using UnityEngine;

/* Fiery Gaze: 3 hits enemies take x% more dmg. */
public class FieryGazePS : PassiveSkillBase
{
  public float PercentPerLvl;
  public float DamageReductionPercent = 0.5f;
  public int NumHits = 3;

  private List<UnitEntity> _immune = new List<UnitEntity>();

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return "Enemies damaged by this unit become 'Exposed', taking " +
           (DamageReductionPercent + PercentPerLvl * (skillLvl - 1)).ToString("#0.#%") +
           " increased damage for the next " + NumHits + (NumHits > 1 ? " hits." : " hit.");
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _unitEntity.BeforeDamageTarget += (obj) =>
    {
      if (obj.Target == null) return;

      var existingStatus = obj.Target.StatusControl.Find<DefenseBoostStatus>("Exposed", _unitEntity);
      if (existingStatus != null && existingStatus.NumOfHits == 1)
      {
        //have to refresh it after hiting is done or the 'exposed' will keep reducing by 1 after each additional hit
        _immune.Add(obj.Target);
      }
    };

    _unitEntity.AfterDamageTarget += (DamageObject dmgObj) =>
    {
      if (dmgObj.Target == null)
        return;
      //Create Exposed Status if not created; else Refresh Number of hits
      var existingStatus = dmgObj.Target.StatusControl.Find<DefenseBoostStatus>("Exposed", _unitEntity);
      if (existingStatus == null && !_immune.Contains(dmgObj.Target))
      {
        existingStatus = new DefenseBoostStatus();
        existingStatus.Name = "Exposed";
        existingStatus.Duration = -1;
        existingStatus.AddedDmgReductionMult = -(DamageReductionPercent + PercentPerLvl * (_skillLvl - 1));
        existingStatus.NumOfHits = NumHits;
        dmgObj.Target.StatusControl.Add(existingStatus, _unitEntity);
      }
      else if (_immune.Contains(dmgObj.Target))
        _immune.Remove(dmgObj.Target);
    };
  }
}
