/*
 * Stacks a one-turn DefenseBoostStatus on the unit each time it takes damage, starting over at the
 * first hit of a new turn. The turn of the latest first hit is remembered, so later hits in that
 * turn add to the existing status instead of creating a new one.
 */
using UnityEngine;

public class AdaptationPS : PassiveSkillBase
{
	public float PercentDmgDecrease = 2f;
	public float PercentGainPerLvl = 0.2f;
	public float PercentMax = 0.5f;

	int _turnOfStatusCreated = -1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "During a single turn, every attack on this unit will increase its damage resistance by "
			+ (PercentDmgDecrease + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + ". (Max " + PercentMax.ToString("#0.#%") + ")";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		unitEntity.AfterTakingDamage += (obj) =>
		{
			// The starting value of -1 never matches the turn counter, so the first hit goes to
			// the else branch.
			if (_turnOfStatusCreated == SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber)
			{
				DefenseBoostStatus status = unitEntity.StatusControl.Find<DefenseBoostStatus>(name, unitEntity);

				// If the status is gone within the turn, a fresh one is added at the base value.
				if(status == null)
				{
					status = new DefenseBoostStatus();
					status.Name = name;
					status.Duration = 1;
					status.AddedDmgReductionMult = PercentDmgDecrease + PercentGainPerLvl * (skillLvl - 1);
					unitEntity.StatusControl.Add(status, unitEntity);
				}
				else
				{
					float val = status.AddedDmgReductionMult;
					val += PercentDmgDecrease + PercentGainPerLvl * (skillLvl - 1);
					// With a 0.1 step and a 0.5 cap, the reduction climbs 0.1, 0.2 and so on, and
					// stays at 0.5 from the fifth hit.
					val = Mathf.Min(val, PercentMax);
					status.ResetValue(val);
				}
			}
			else
			{
				// The toast appears only on the first hit of each turn.
				_turnOfStatusCreated = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos,"ADAPTATION",SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem],SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem],0.7f);
				DefenseBoostStatus status = new DefenseBoostStatus();
				status.Name = name;
				status.Duration = 1;
				status.AddedDmgReductionMult = PercentDmgDecrease + PercentGainPerLvl * (skillLvl - 1);
				unitEntity.StatusControl.Add(status, unitEntity);
			}
		};
	}
}
