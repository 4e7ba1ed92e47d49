/*
 * Status that raises or lowers a unit's maximum HP, flat or fractional, while keeping its current
 * HP at the same fraction of the maximum. ApplyParameters and RemoveParameters record that
 * fraction first, change the unit's HP parameters, then rescale CurHp. Player units use their
 * team's pooled HP and force a recalculation of the team maximum, while other units use their own
 * TotMing. ResetValue removes, changes and re-applies, and CleanUp removes, so the parameters hold
 * the sum of live boosts.
 */
using UnityEngine;

public class HPBoostStatus : StatusData
{
	public int AddedHP;
	public float AddedHPMult;

	public override string Description
	{ 
		get
		{
			if (AddedHP != 0)
				return (AddedHP > 0 ? "+" : string.Empty) + AddedHP + " HP";

			return (AddedHPMult > 0 ? "+" : string.Empty) + AddedHPMult.ToString("0.#%") + " HP";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "HP";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			if (AddedHP < 0 || AddedHPMult < 0)
				return BuffTypeEnum.Negative;
			
			return BuffTypeEnum.Positive;
		}
	}
	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		base.Initialise (affectedUnit, originator, reinitFromSave);
		// we dont wanna calculate the status params the second time around cuz the parameters were saved
		if (!reinitFromSave)
			ApplyParameters ();
	}

	public void ResetValue (int amt)
	{
		RemoveParameters ();
		AddedHP = amt;
		AddedHPMult = 0;
		ApplyParameters ();
	}

	public void ResetValue (float amt)
	{
		RemoveParameters ();
		AddedHP = 0;
		AddedHPMult = amt;
		ApplyParameters ();
	}

	public override void CleanUp ()
	{
		RemoveParameters ();
		base.CleanUp ();
	}

	public override void UpdateTurnEnd ()
	{
		base.UpdateDuration ();
	}

	void ApplyParameters ()
	{
		// Player units share team HP, so the ratio and the new maximum come from the team totals.
		// A team index other than 1 is treated as team 2.
		WanJiaQiu unit = AffectedUnit as WanJiaQiu;
		if (unit != null)
		{
			float teamHPPercentage = 1;
			if (unit.TeamIndex == 1)
				teamHPPercentage = CoreGameManager.Instance.Team1CurHP / (float)CoreGameManager.Instance.Team1MaxHP;
			else
				teamHPPercentage = CoreGameManager.Instance.Team2CurHP / (float)CoreGameManager.Instance.Team2MaxHP;
			
			AffectedUnit.StatusControl.Parameters.HpBonus += AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult += AddedHPMult;
			// The team maximum must be recalculated before it is read below, or the old maximum
			// would be used to rescale CurHp.
			CoreGameManager.Instance.CalculateTeamIdxMaxHp (unit.TeamIndex);
			
			if (unit.TeamIndex == 1)
			{
				var newCurHP = Mathf.FloorToInt (teamHPPercentage * CoreGameManager.Instance.Team1MaxHP);
				AffectedUnit.CurHp = newCurHP;
			}
			else
			{
				var newCurHP = Mathf.FloorToInt (teamHPPercentage * CoreGameManager.Instance.Team2MaxHP);
				AffectedUnit.CurHp = newCurHP;
			}
		}
		else
		{
			// The ratio is taken before the parameters change. For example, 300 of 400 is 0.75,
			// and if the boost lifts TotMing to 500, CurHp becomes floor(375) = 375.
			var unitHPRatio = AffectedUnit.CurHp / (float)AffectedUnit.TotMing;
			
			AffectedUnit.StatusControl.Parameters.HpBonus += AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult += AddedHPMult;
			
			var newCurHP = Mathf.FloorToInt (unitHPRatio * AffectedUnit.TotMing);
			AffectedUnit.CurHp = newCurHP;
		}
	}

	/// <summary>
	/// Follows the same steps as ApplyParameters with the values subtracted, so removing a boost
	/// shrinks CurHp by the same fraction.
	/// </summary>
	void RemoveParameters ()
	{
		WanJiaQiu unit = AffectedUnit as WanJiaQiu;
		if (unit != null)
		{
			float teamHPPercentage = 1;
			if (unit.TeamIndex == 1)
				teamHPPercentage = CoreGameManager.Instance.Team1CurHP / (float)CoreGameManager.Instance.Team1MaxHP;
			else
				teamHPPercentage = CoreGameManager.Instance.Team2CurHP / (float)CoreGameManager.Instance.Team2MaxHP;
			
			AffectedUnit.StatusControl.Parameters.HpBonus -= AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult -= AddedHPMult;
			CoreGameManager.Instance.CalculateTeamIdxMaxHp (unit.TeamIndex);
			
			if (unit.TeamIndex == 1)
			{
				var newCurHP = Mathf.FloorToInt (teamHPPercentage * CoreGameManager.Instance.Team1MaxHP);
				AffectedUnit.CurHp = newCurHP;
			}
			else
			{
				var newCurHP = Mathf.FloorToInt (teamHPPercentage * CoreGameManager.Instance.Team2MaxHP);
				AffectedUnit.CurHp = newCurHP;
			}
		}
		else
		{
			var unitHPRatio = AffectedUnit.CurHp / (float)AffectedUnit.TotMing;
			
			AffectedUnit.StatusControl.Parameters.HpBonus -= AddedHP;
			AffectedUnit.StatusControl.Parameters.HpMult -= AddedHPMult;
			
			var newCurHP = Mathf.FloorToInt (unitHPRatio * AffectedUnit.TotMing);
			AffectedUnit.CurHp = newCurHP;
		}
	}
}
