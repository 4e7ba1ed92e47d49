/*
 * Status that makes a unit immune to negative statuses through a counter in its status parameters.
 * A fresh Initialise adds one and CleanUp takes one away. Duration counts down at each turn start.
 */
using UnityEngine;

public class ImmunityStatus : StatusData 
{
	#region implemented abstract members of StatusData
	public override string Description
	{ 
		get
		{
			return "Immune to all incoming negative status effects.";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "IMMU";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			return BuffTypeEnum.Positive;
		}
	}
	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		base.Initialise (affectedUnit, originator, reinitFromSave);
		// the stack was saved with the parameters
		if (!reinitFromSave)
			AffectedUnit.StatusControl.Parameters.StatusImmuneStack ++;
	}

	public override void CleanUp ()
	{
		// Matches the increment, so nested immunity statuses unwind one at a time.
		AffectedUnit.StatusControl.Parameters.StatusImmuneStack --;
		base.CleanUp ();
	}

	public override void UpdateTurnStart ()
	{
		base.UpdateDuration ();
	}
	#endregion
}
