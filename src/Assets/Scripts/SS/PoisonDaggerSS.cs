/*
 * Poison Dagger skill: for the rest of the player turn it strengthens a limited number of the
 * active player unit's hits and poisons each target struck. Activate moves the aura to the active
 * unit if needed, then hooks that unit's BeforeDamageTarget and the manager's OnPlayerTurnEnd.
 * HandleBeforeDamageTarget counts boosted hits in _count and calls Deactivate itself on the first
 * hit after the limit. Deactivate unhooks both events, so Activate must run first to set
 * _affectedUnit.
 */
using UnityEngine;

public class PoisonDaggerSS : SpecialSkillBase
{
	public float BaseAtkPercentBonus;

	public float PercentGainPerLvl = 10;

	public int PoisonDuration = 1;

	public int NumOfEnemyRicochets = 1;

	/// <summary>
	/// Boosted hits so far in this activation; Activate resets it to zero.
	/// </summary>
	private int _count;

	private WanJiaQiu _affectedUnit;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Active unit's first " + NumOfEnemyRicochets + " strike(s) will have a damage increase of " + (BaseAtkPercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " and also cause your target to become poisoned.";
	}

	public override void Activate()
	{
		// When another unit owns the skill, input stays off for 1.5 times the aura transfer tween,
		// then comes back on.
		if (_unitEntity != SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit)
		{
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
			_auraEffect.TransferToUnitTween(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, delegate
			{
				SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
			}));
		}
		_count = 0;
		_affectedUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
		// Hooked on the active unit, not on _unitEntity, so the bonus follows whoever is taking
		// the turn.
		_affectedUnit.BeforeDamageTarget += HandleBeforeDamageTarget;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd += Deactivate;
	}

	public override void Deactivate()
	{
		_affectedUnit.BeforeDamageTarget -= HandleBeforeDamageTarget;
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnPlayerTurnEnd -= Deactivate;
		base.Deactivate();
	}

	private void HandleBeforeDamageTarget(DamageObject dmgObj)
	{
		// With NumOfEnemyRicochets 1 the first hit is boosted and the second hit gets no bonus and
		// ends the skill.
		if (_count < NumOfEnemyRicochets)
		{
			_count++;
			// Bonus is a fraction of the hit's OriginalDmg, e.g. base 0.5, gain 0.25, level 3
			// gives 1.0, so 100 original damage adds 100.
			dmgObj.AdditionalDmg += Utility.FloatToInt(dmgObj.OriginalDmg * (BaseAtkPercentBonus + PercentGainPerLvl * (_skillLvl - 1)));
			// Looks up a poison already put on the target by this skill's name and caster; if
			// found it is refreshed rather than stacked.
			PoisonStatus poisonStatus = dmgObj.Target.StatusControl.Find<PoisonStatus>(name, _unitEntity);
			if (poisonStatus == null)
			{
				poisonStatus = new PoisonStatus();
				poisonStatus.Name = name;
				poisonStatus.Duration = PoisonDuration;
				poisonStatus.OriginatorElem = dmgObj.Target.AssignedUnitData.Elem;
				dmgObj.Target.StatusControl.Add(poisonStatus, _unitEntity);
			}
			else
			{
				poisonStatus.Name = name;
				poisonStatus.Duration = PoisonDuration;
				// Remaining is reset too, so a reapplied poison restarts its full countdown.
				poisonStatus.Remaining = PoisonDuration;
			}
			// Toast colours come from the caster's element, not the active unit's.
			SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "POISON DAGGER", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
		}
		else
		{
			Deactivate();
		}
	}
}
