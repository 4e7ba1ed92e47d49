/*
 * Status that absorbs incoming damage up to a shield amount before it reaches the unit. It hooks
 * the unit's before-damage event and takes additional damage first, then original damage. It shows
 * at most one toast per turn number and removes itself once the shield is used up. Otherwise,
 * duration counts down at each turn start.
 */
using UnityEngine;

public class ManaShieldStatus : StatusData
{
	public int ShieldAmt;
	public ElementEnum OriginatorElement;

	public override string Description
	{ 
		get
		{
			return "You are shielded for " + ShieldAmt + " damage.";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "SHIELD";
		}
	}
	public override BuffTypeEnum BuffType
	{ 
		get
		{
			return BuffTypeEnum.Positive;
		}
	}

	#region implemented abstract members of StatusData
	public override void Initialise (UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
	{
		base.Initialise (affectedUnit, originator, reinitFromSave);

		// Unhooking first keeps a repeated Initialise from hooking the handler twice.
		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		AffectedUnit.BeforeTakingDamage += HandleBeforeTakingDamage;
	}

	public void ResetAmt (int amt)
	{
		ShieldAmt = amt;
	}

	public override void CleanUp ()
	{
		AffectedUnit.BeforeTakingDamage -= HandleBeforeTakingDamage;
		base.CleanUp ();
	}

	int _turnToastLastCreated = -1;
	void HandleBeforeTakingDamage (DamageObject dmgObj)
	{
		// For example, a shield of 30 against 10 additional and 50 original damage: additional
		// drops to 0, leaving 20 of shield. Original then drops to 30 and the shield to 0, so the
		// status is removed.
		if (dmgObj.AdditionalDmg >= ShieldAmt)
		{
			dmgObj.AdditionalDmg -= ShieldAmt;
			ShieldAmt = 0;
		}
		else
		{
			ShieldAmt -= dmgObj.AdditionalDmg;
			dmgObj.AdditionalDmg = 0;
			if (dmgObj.OriginalDmg >= ShieldAmt)
			{
				dmgObj.OriginalDmg -= ShieldAmt;
				ShieldAmt = 0;
			}
			else
			{
				ShieldAmt -= dmgObj.OriginalDmg;
				dmgObj.OriginalDmg = 0;
			}
		}

		// toast
		if (_turnToastLastCreated != CoreGameManager.Instance.TurnNumber)
		{
			_turnToastLastCreated = CoreGameManager.Instance.TurnNumber;
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast (dmgObj.WorldPos, "SHIELD", 
				SolvaraColor.ElementColor1 [(int)OriginatorElement], SolvaraColor.ElementColor2 [(int)OriginatorElement],
				0.7f);
		}

		if (ShieldAmt <= 0)
		{
			CleanUp ();
			AffectedUnit.StatusControl.Statuses.Remove (this);
		}
	}

	public override void UpdateTurnStart ()
	{
		base.UpdateDuration ();
	}
	#endregion
}
