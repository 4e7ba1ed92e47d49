/*
 * Status that changes how much damage a unit takes, as a flat per-hit value or a fraction, and can
 * end after a number of hits instead of turns. Values are added to the unit's status parameters on
 * Initialise, swapped by ResetValue and subtracted in CleanUp. When NumOfHits is set, a damage
 * handler counts hits down and removes the status at zero. Otherwise, duration counts down at each
 * turn start.
 */
using UnityEngine;

public class DefenseBoostStatus : StatusData
{
	public int AddedDmgReduction;
	public float AddedDmgReductionMult;
	/// <summary>
	/// The number of hits this stat buff/debuff shall last for. 0 if lasts for whole duration
	/// </summary>
	public int NumOfHits;

	public override string Description
	{ 
		get
		{
			// since damage reduction is expressed in negative
			if (AddedDmgReduction != 0)
				return (-AddedDmgReduction > 0 ? "+" : string.Empty) + -AddedDmgReduction + " damage taken per hit" + (NumOfHits > 0 ? (" for " + NumOfHits + (NumOfHits > 1 ? " hits" : " hit")) : string.Empty);
			
			return (-AddedDmgReductionMult > 0 ? "+" : string.Empty) + (-AddedDmgReductionMult).ToString("0.#%") + " in damage received" + (NumOfHits > 0 ? (" for " + NumOfHits + (NumOfHits > 1 ? " hits" : " hit")) : string.Empty);
		}
	}
	public override string ShortForm
	{
		get
		{
			return "DEF";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			// Any negative value means more damage taken, so the status counts as a debuff.
			if (AddedDmgReduction < 0 || AddedDmgReductionMult < 0)
				return BuffTypeEnum.Negative;

			return BuffTypeEnum.Positive;
		}
	}
	#region implemented abstract members of StatusData
	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		base.Initialise (affectedUnit, originator, reinitFromSave);
		// we dont wanna calculate the status params the second time around cuz the parameters were saved
		if (!reinitFromSave)
		{
			AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
			AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
		}
		// This sits outside the reload check, so a status restored from a save also counts hits.
		if (NumOfHits > 0)
			AffectedUnit.AfterTakingDamage += HandleAfterTakingDamage;
	}

	public void ResetValue (int amt)
	{
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		AddedDmgReduction = amt;
		AddedDmgReductionMult = 0;
		AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
	}

	public void ResetValue (float amt)
	{
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		AddedDmgReduction = 0;
		AddedDmgReductionMult = amt;
		AffectedUnit.StatusControl.Parameters.DmgReduction += AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult += AddedDmgReductionMult;
	}

	public override void CleanUp ()
	{
		AffectedUnit.StatusControl.Parameters.DmgReduction -= AddedDmgReduction;
		AffectedUnit.StatusControl.Parameters.DmgReductionMult -= AddedDmgReductionMult;
		base.CleanUp ();
	}

	public override void UpdateTurnStart ()
	{
		base.UpdateDuration ();
	}

	void HandleAfterTakingDamage (DamageObject dmgObj)
	{
		// With NumOfHits 2, the first hit leaves 1. The second reaches 0, unhooks the handler,
		// zeroes Duration and asks the status control to remove the status.
		NumOfHits -= 1;
		if (NumOfHits <= 0)
		{
			AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
			Duration = 0;
			AffectedUnit.StatusControl.Remove (this);
		}
	}
	#endregion
}
