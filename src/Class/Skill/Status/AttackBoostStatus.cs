/// <summary>
/// Status that adds a flat or fractional attack bonus to a unit by writing into its status
/// parameters and takes it back out on cleanup. Initialise adds both fields once. Each ResetValue
/// overload subtracts the old values, switches to a purely flat or purely fractional bonus, and
/// adds again. CleanUp subtracts, so the parameters hold the sum of live boosts.
/// </summary>
public class AttackBoostStatus : StatusData 
{
	public int AddedATK;
	public float AddedATKMult;

	public override string Description
	{ 
		get
		{
			// The flat value wins when it is non-zero. Otherwise AddedATKMult 0.15 reads "+15%
			// ATK", and -0.1 reads "-10% ATK", with the minus sign coming from the format.
			if (AddedATK != 0)
				return (AddedATK > 0 ? "+" : string.Empty) + AddedATK + " ATK";
			
			return (AddedATKMult > 0 ? "+" : string.Empty) + AddedATKMult.ToString("0.#%") + " ATK";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "ATK";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			if (AddedATK < 0 || AddedATKMult < 0)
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
			AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
			AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
		}
	}

	public void ResetValue (int amt)
	{
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		AddedATK = amt;
		AddedATKMult = 0;
		AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
	}

	public void ResetValue (float amt)
	{
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		AddedATK = 0;
		AddedATKMult = amt;
		AffectedUnit.StatusControl.Parameters.AtkBonus += AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult += AddedATKMult;
	}

	public override void CleanUp ()
	{
		AffectedUnit.StatusControl.Parameters.AtkBonus -= AddedATK;
		AffectedUnit.StatusControl.Parameters.AtkMult -= AddedATKMult;
		base.CleanUp ();
	}

	/// <summary>
	/// Duration counts down at the end of each turn.
	/// </summary>
	public override void UpdateTurnEnd ()
	{
		base.UpdateDuration ();
	}
	#endregion
}
