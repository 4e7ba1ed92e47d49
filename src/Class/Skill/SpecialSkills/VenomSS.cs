/*
 * While the player turn lasts, every strike hit by the active player unit poisons the target.
 * Activate hooks the strike event on the active unit and stores that unit so Deactivate unhooks
 * the same one at player turn end. If the caster is not the active unit, input is blocked while
 * the aura tweens over and is re-enabled by a delayed callback. A first hit on a target adds a new
 * poison status and shows a toast, while later hits only refresh its length.
 */
using UnityEngine;

public class VenomSS : SpecialSkillBase 
{
	#region Inspector Fields
	public int BaseDurationTurns = 2;
	public float DurationGainPerLvl = 0.5f;
	#endregion
	private WanJiaQiu _skillActiveOnUnit;

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		// The level is rounded down to an even number before scaling. With defaults, level 1 gives
		// 2 turns, levels 2 and 3 give 2 + 1 = 3, and level 4 gives 4.
		return "Active unit's attacks cause enemies to become poisoned (5% of Max. HP per turn) for " + (BaseDurationTurns + (skillLvl % 2 == 1 ? ((skillLvl - 1) * DurationGainPerLvl) : (skillLvl * DurationGainPerLvl)).FloatToInt ()) + " turns.";
	}

	public override void Activate ()
	{
		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
		{
			CoreGameInputController.Instance.EnableUserInput = false;
			_auraEffect.TransferToUnitTween (CoreGameManager.Instance.CurActivePlayerUnit);
			CoreGameFixedUpdateController.Instance.AddFixedEnumerator (Utility.WaitForSecondsCallBackCoroutine (UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, () =>
			{
				CoreGameInputController.Instance.EnableUserInput = true;
			}));
		}

		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += HandleDamageTarget;
		CoreGameManager.Instance.OnPlayerTurnEnd += Deactivate;
	}

	public override void Deactivate ()
	{
		_skillActiveOnUnit.AfterStrikeHit -= HandleDamageTarget;
		CoreGameManager.Instance.OnPlayerTurnEnd -= Deactivate;
		base.Deactivate ();
	}

	#region Event Handler
	void HandleDamageTarget (DamageObject dmgObj)
	{
		// Looks up an existing poison from this skill and caster, so repeated hits refresh it
		// instead of stacking.
		var status = dmgObj.Target.StatusControl.Find <PoisonStatus> (name, _unitEntity);
		if (status == null)
		{
			status = new PoisonStatus ();
			status.Name = name;
			status.Duration = BaseDurationTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * DurationGainPerLvl).FloatToInt () : (_skillLvl * DurationGainPerLvl).FloatToInt ());
			status.OriginatorElem = dmgObj.Target.AssignedUnitData.Elem;
			dmgObj.Target.StatusControl.Add (status, _unitEntity);
			// toast only when it's the first time the unit is given the status, we dont wanna spam
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast (_unitEntity.transform.position, "POISON", 
				SolvaraColor.ElementColor1 [(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2 [(int)_unitEntity.AssignedUnitData.Elem],
				0.7f);
		}
		else
		{
			status.Name = name;
			status.Duration = BaseDurationTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * DurationGainPerLvl).FloatToInt () : (_skillLvl * DurationGainPerLvl).FloatToInt ());
			// Resetting Remaining as well as Duration restarts the countdown at the full length.
			status.Remaining = BaseDurationTurns + (_skillLvl % 2 == 1 ? ((_skillLvl - 1) * DurationGainPerLvl).FloatToInt () : (_skillLvl * DurationGainPerLvl).FloatToInt ());
		}
	}
	#endregion
}
