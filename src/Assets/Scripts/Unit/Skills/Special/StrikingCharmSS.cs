/*
 * Gives the active player unit extra damage on its next few strikes, with more strikes for more
 * blessings of a chosen attribute. Activate moves the aura to the active unit if it is not the
 * caster. It then sets the charge count from the caster's blessing total and hooks that unit's
 * BeforeDamageTarget event. Each hooked hit adds a percentage of its original damage and uses a
 * charge. The hit after the last charge unhooks the handler through Deactivate.
 */
using System.Xml.Serialization;
using UnityEngine;

// StrikingCharm: Active unit's first strikes deal increased damage
public class StrikingCharmSS : SpecialSkillBase 
{
	int _totalCriticalHits;
	/// <summary>
	/// The unit whose event was hooked; Deactivate unhooks from this unit even if the active unit
	/// changes.
	/// </summary>
	WanJiaQiu _affectedUnit;

	public int BaseCriticalHits = 1;
	public float BaseDamageIncrease = 25f;
	
	public float DamageGainPerLvl = 1f;

	public AttributeEnum AttributeType;
	public int BlessingIncreaseHitCount = 3;
	
	public int MaxHitCount = 3;
	
	#region implemented abstract members of SpecialSkillBase
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Active unit's first " + BaseCriticalHits + " strikes will deal " + (BaseDamageIncrease + DamageGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " damage. No. of strikes increase with every " + BlessingIncreaseHitCount + " " + AttributeType.ToString().ToUpper() + " blessings. (Max " + MaxHitCount + ")";
	}

	public override void Activate ()
	{
		base.Activate ();
		
		if(_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
		}
		
		// Integer division counts completed blessing steps, and only those extra strikes are
		// capped at MaxHitCount. For example, 7 blessings with a step of 3 gives 2 extra, for 3
		// strikes with a base of 1.
		_totalCriticalHits = BaseCriticalHits + Mathf.Min(CalculateNumOfBlessing() / BlessingIncreaseHitCount, MaxHitCount);
		_affectedUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_affectedUnit.BeforeDamageTarget += HandleBeforeDamageTarget;
	}

	public override void Deactivate ()
	{
		_affectedUnit.BeforeDamageTarget -= HandleBeforeDamageTarget;
		base.Deactivate();
	}
	
	#endregion

	/* HELPERS */
	void HandleBeforeDamageTarget (DamageObject dmgObj)
	{
		if(_totalCriticalHits > 0)
		{
			_totalCriticalHits--;
			
			// Bonus is added to AdditionalDmg before the damage is applied: 200 original at a 0.3
			// multiplier adds 60.
			dmgObj.AdditionalDmg += Utility.FloatToInt(dmgObj.OriginalDmg * (BaseDamageIncrease + DamageGainPerLvl * (_skillLvl - 1)));
			
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos,"STRIKING CHARM",
			                    SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],
			                    SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem],
			                    .5f);
		}
		else
		{
			// The first hit after charges run out gets no bonus and ends the skill.
			Deactivate();
		}
	}

	int CalculateNumOfBlessing()
	{
		// Blessing counts are read from WanJiaQiu user data; any other caster type counts as 0
		// blessings, leaving only BaseCriticalHits.
		WanJiaQiu unit = _unitEntity as WanJiaQiu;
		if(unit == null)
		{
			return 0;
		}
		switch(AttributeType)
		{
		case AttributeEnum.ATK:
			return unit.AssignedUserUnitData.AtkBless;
		case AttributeEnum.HP:
			return unit.AssignedUserUnitData.HpBless;
		case AttributeEnum.REC:
			return unit.AssignedUserUnitData.RecBless;
		case AttributeEnum.SPD:
			return unit.AssignedUserUnitData.SpdBless;
		default:
			return 0;
		}
	}


}
