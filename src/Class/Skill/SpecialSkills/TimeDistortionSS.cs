/*
 * Gives the currently active player unit a chance, on each strike hit, to push back an enemy's
 * cooldown for as long as the turn lasts. Activate moves the aura to the active unit, seeds a
 * random generator, clears the per-activation list of slowed targets and hooks the strike event on
 * that unit. The turn-change event then calls Deactivate, which unhooks from the same stored unit
 * even if the active unit has changed. A creep gets one randomly picked attack's cooldown raised,
 * while a WanJiaQiu target gets its special skill delayed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class TimeDistortionSS : SpecialSkillBase 
{
	#region Inspector Fields
	/// <summary>
	/// e.g: 25% (of hitting) to add 2 Turns to an Opposing Unit's next Action
	/// </summary>
	public float BasePercentBonus;
	public float PercentGainPerLvl = 10;
	/// <summary>
	/// CD to increase by
	/// </summary>
	public int NumOfTurnsCdIncreasesBy = 2;
	#endregion

	/// <summary>
	/// Targets already slowed during this activation. A target is added only on a successful roll,
	/// so a failed roll lets later hits on it try again.
	/// </summary>
	private List <UnitEntity> _slowedUnits = new List <UnitEntity> ();
	private WanJiaQiu _skillActiveOnUnit;
	private UnityRandom _random;

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		return "Active unit's strikes have a " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")
				+ " chance to slow down one attack of each enemy you strike by " + NumOfTurnsCdIncreasesBy + (NumOfTurnsCdIncreasesBy > 1 ? " turns." : " turn.");
	}

	public override void Activate ()
	{
		base.Activate ();
		if (_unitEntity != CoreGameManager.Instance.CurActivePlayerUnit)
			_auraEffect.TransferToUnitTween (CoreGameManager.Instance.CurActivePlayerUnit);
		// Seeding from the unit index plus the setup seed makes the rolls repeat for the same seed
		// and unit.
		_random = new UnityRandom(_unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		_slowedUnits.Clear ();
		_skillActiveOnUnit = CoreGameManager.Instance.CurActivePlayerUnit;
		_skillActiveOnUnit.AfterStrikeHit += HandleCollisionWithEnemyUnit;
		CoreGameManager.Instance.OnTurnChanged += Deactivate;
	}

	public override void Deactivate ()
	{
		_skillActiveOnUnit.AfterStrikeHit -= HandleCollisionWithEnemyUnit;
		CoreGameManager.Instance.OnTurnChanged -= Deactivate;
		base.Deactivate ();
	}

	#region Event Handler
	void HandleCollisionWithEnemyUnit (DamageObject dmgObj)
	{
		if (!_slowedUnits.Contains (dmgObj.Target) && _random.Range(0f, 1f) < (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)))
		{
			_slowedUnits.Add (dmgObj.Target);

			var creepTarget = dmgObj.Target as CreepUnit;
			if (creepTarget != null) // we set CD for a specific skill on creep
			{
				creepTarget.IncreaseAtkCd (NumOfTurnsCdIncreasesBy, _random.Range (0, creepTarget.FSSkills.Length));
			}
			else // we set a wanjiaqiu's specialskill remaining turns
			{
				var wanjiaqiuTarget = dmgObj.Target as WanJiaQiu;
				if (wanjiaqiuTarget)
				{
					wanjiaqiuTarget.SpecialSkillTurnsBeforeUsable += NumOfTurnsCdIncreasesBy;
				}
			}
		}
	}
	#endregion
}
