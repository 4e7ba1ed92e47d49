/*
 * Status that blocks healing through a per-unit counter in the status parameters. Each fresh
 * Initialise adds one and CleanUp takes one away, so overlapping Fester statuses nest. Duration
 * counts down at the end of each turn.
 */
using UnityEngine;

public class FesterStatus : StatusData
{
	private int _originalTotalRec;

	#region implemented abstract members of StatusData

	public override string Description
	{ 
		get
		{
			return "Unable to heal others or be healed.";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "FES";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			return BuffTypeEnum.Negative;
		}
	}
	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		base.Initialise (affectedUnit, originator, reinitFromSave);

		// the stack was saved with the parameters
		if (!reinitFromSave)
			affectedUnit.StatusControl.Parameters.FesterStack ++;
	}

	public override void CleanUp ()
	{
		// Mirrors the increment in Initialise, so the counter returns to its earlier value.
		AffectedUnit.StatusControl.Parameters.FesterStack --;
		base.CleanUp ();
	}

	public override void UpdateTurnEnd ()
	{
		base.UpdateDuration ();
	}
	#endregion
}
