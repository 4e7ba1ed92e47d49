/*
 * Gives the active player unit a limited number of bleed-inflicting strikes. Activate moves the
 * aura to the active unit if it is not the caster and works out the strike count from the skill
 * level. It then hooks the unit's AfterStrikeHit event and the player turn end.
 * HandleStrikeEnemyUnit spends one charge per hit and applies or refreshes a 3-turn bleed.
 * Deactivate unhooks both events, so the effect ends on the hit after the last charge or at turn
 * end, whichever comes first.
 */
using UnityEngine;
using System.Xml.Serialization;

// Shred SS: Enemy units hit will receive bleeding status for x turns
public class ShredSS : SpecialSkillBase 
{
	/// <summary>
	/// Remaining bleed-applying hits, set in Activate and counted down by HandleStrikeEnemyUnit.
	/// </summary>
	int _totalClawHits;
	/// <summary>
	/// The unit whose AfterStrikeHit was hooked; Deactivate unhooks from this same unit even if the
	/// active unit has changed since.
	/// </summary>
	WanJiaQiu _skillActiveOnUnit;
	
	public int BaseClawHits = 1;
	public float GainPerLvl = .5f;

	
	#region implemented abstract members of SpecialSkillBase
	
	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// Odd levels use (level - 1) * GainPerLvl and even levels use level * GainPerLvl. With
		// GainPerLvl 0.5, level 3 gives 1 extra (2 hits) and level 4 gives 2 extra (3 hits).
		// Activate uses the same formula, so any change must be made in both places.
		return "Active unit's first " + (BaseClawHits + Utility.FloatToInt(skillLvl % 2 == 1 ? (skillLvl - 1) * GainPerLvl : skillLvl * GainPerLvl) ).ToString("0.##") + " attacks will cause enemies to bleed (8% of current HP per turn) for 3 turns.";
	}

	public override void Activate ()
	{
		// Input stays off for 1.5 times the aura transfer tween, so the player cannot act while
		// the aura is still moving.
		if(_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
			
			_auraEffect.TransferToUnitTween(CoreGameManager.Instance.CurActivePlayerUnit);
			
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine
			                                            (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f,()=>
			                                             {
				SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
			}));
		}
		
		_totalClawHits = BaseClawHits + Utility.FloatToInt(( _skillLvl % 2 == 1 ? (_skillLvl - 1) * GainPerLvl : _skillLvl * GainPerLvl));
		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += HandleStrikeEnemyUnit;
		// Ending on player turn end keeps unused charges from carrying into a later turn.
		CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
	}

	public override void Deactivate ()
	{
		_skillActiveOnUnit.AfterStrikeHit -= HandleStrikeEnemyUnit;
		CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
		
		base.Deactivate();
	}
	
	#endregion
	
	/* HELPERS */
	void HandleStrikeEnemyUnit (DamageObject dmgObj)
	{
		// Hits with no target are ignored and use no charge.
		if(dmgObj.Target == null)
		{
			return;
		}
		else if(_totalClawHits > 0)
		{
			_totalClawHits--;

			// An existing bleed is only refreshed to 3 turns when it has 1 or fewer turns left; a
			// longer one is left as it is, so bleeds never stack.
			BleedStatus bleed = dmgObj.Target.StatusControl.Find<BleedStatus>() as BleedStatus;
			if(bleed == null)
			{
				bleed = new BleedStatus();
				bleed.Name = name;
				bleed.Duration = 3;
				dmgObj.Target.StatusControl.Add(bleed,_unitEntity);
			}
			else if(bleed.Remaining <= 1)
			{
				bleed.Remaining = 3;
				bleed.Duration = 3;
				bleed.Name = name;
			}
			
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos,"SHRED",SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem],SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem],0.7f);
		}
		else
		{
			// Reached on the first hit after charges run out, so that hit gets no bleed.
			Deactivate();
		}
	}


}
