/*
 * After each damage it deals, lowers the target's speed for 1 turn through a named
 * SpeedBoostStatus. For creep targets it may also push back one attack cooldown. The same
 * percentage serves as both the share of speed removed and the chance of the cooldown delay.
 */
using UnityEngine;

public class SlowPS : PassiveSkillBase
{
    UnityRandom _random;

	public float BasePercent = 1f;
	public float PercentGainPerLvl = 1f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Format("Slows down each enemy that is hit by {0} per hit for 1 turn.", (BasePercent + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);

	    // This stream is seeded from the match seed alone, without the unit index.
	    _random = new UnityRandom(CoreGameManager.Setup.RandomSeed);

        unitEntity.AfterDamageTarget += dmgObj =>
            {
                if (dmgObj.Target == null) { return; }
                // Looks up this skill's status on the target, so a hit can refresh it instead of
                // adding a second one.
                SpeedBoostStatus status = dmgObj.Target.StatusControl.Find<SpeedBoostStatus>(name, _unitEntity);

                if (status == null)
                {
                    status = new SpeedBoostStatus();
                    status.Name = name;
                    status.Duration = 1;
                    // Example: USuDu 400 at 0.05 gives an AddedSPD of -20.
                    status.AddedSPD -= Utility.FloatToInt(dmgObj.Target.USuDu * (BasePercent + PercentGainPerLvl * (skillLvl - 1)));
                    dmgObj.Target.StatusControl.Add(status, unitEntity);
                }
                else if (status.Remaining <= 1)
                {
                    status.Duration = 1;
                    status.Remaining = status.Duration;
                    status.ResetValue(-Utility.FloatToInt(dmgObj.Target.USuDu * (BasePercent + PercentGainPerLvl * (skillLvl - 1))));
                    status.Name = name;
                }

                CreepUnit creepUnit = dmgObj.Target as CreepUnit;
                if (creepUnit != null)
                {
                    // A failed roll returns before the toast. So creep targets show the toast only
                    // when a cooldown is delayed, while other targets always show it.
                    if (BasePercent + PercentGainPerLvl * (skillLvl - 1) < _random.Range(0f, 1f))
                    {
                        return;
                    }
                    creepUnit.IncreaseAtkCd(1, _random.Range(0, creepUnit.FSSkills.Length));
                }
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, name.ToUpper(), SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
            };
    }
}
