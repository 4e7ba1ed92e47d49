/*
 * Status that deals damage at each turn start equal to a percentage of the affected unit's current
 * health, then counts its duration down.
 */
using UnityEngine;

public class BleedStatus : StatusData
{
	public ElementEnum OriginatorElem;
	public int DamagePercent = 8;

	#region implemented abstract members of StatusData
	public override string Description
	{ 
		get
		{
			return DamagePercent + "% of this unit's current Health will be lost each turn.";
		}
	}
	public override string ShortForm
	{
		get
		{
			return "BLEED";
		}
	}
	public override StatusData.BuffTypeEnum BuffType
	{ 
		get
		{
			return BuffTypeEnum.Negative;
		}
	}
	public override void CleanUp ()
	{
		base.CleanUp ();
	}

	public override void UpdateTurnStart ()
	{
		// A destroyed or missing unit takes no damage, and its duration is not counted down.
		if (!AffectedUnit)
			return;
		
		DamageObject dmgObj = new DamageObject ();
		dmgObj.WorldPos = AffectedUnit.transform.position;
		dmgObj.Originator = null;
		dmgObj.Target = AffectedUnit;
		dmgObj.Element = OriginatorElem;
		WanJiaQiu playerUnit = AffectedUnit as WanJiaQiu;
		// Player units scale by their share of team HP times UMing. Other units take the plain
		// share, for example 8% of 250 current HP is 20.
		if (playerUnit != null)
			dmgObj.OriginalDmg = ((float)playerUnit.CurHp / (float)playerUnit.TotalTeamHp * (DamagePercent / 100f) * AffectedUnit.UMing).FloatToInt ();
		else
			dmgObj.OriginalDmg = (AffectedUnit.CurHp * (DamagePercent / 100f)).FloatToInt ();
		dmgObj.AdditionalDmg = 0;
		AffectedUnit.TakeDamage (dmgObj);
		UpdateDuration ();
	}
	#endregion
}
