/*
 * At Init, adds one to the unit's flying stack and raises SPD; for example, base 10 with 1 per
 * level gives +12 at level 3.
 */
using UnityEngine;

/* Flying: pass thru enemies, SPD bonus */
public class FlyingPS : PassiveSkillBase
{
  public int BaseSpdIncrease = 10;
  public int SpdGainPerLvl = 1;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    int spdGain = (BaseSpdIncrease + SpdGainPerLvl * (skillLvl - 1));
    return "Unit passes through enemies when moving. SPD increased by " + spdGain + ".";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    // This is a counter rather than a flag, so several sources can each add one.
    unitEntity.StatusControl.Parameters.FlyingStack++;
    unitEntity.StatusControl.Parameters.SpdBonus += (BaseSpdIncrease + SpdGainPerLvl * (skillLvl - 1));
  }
}
