/*
 * Protect skill: for a set number of turns every hit aimed at a chosen team's units is redirected
 * to the caster. Activate records the turn, plays a boost effect on the caster and hooks each unit
 * of the team that GetOpposingTeamIdx returns for the caster's team, then listens to
 * OnTurnChanged. HandleRemoveAllListeners ends the effect once enough turns have passed. Units
 * removed from play unhook themselves through HandleRemoveListener.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProtectSS : SpecialSkillBase
{
	public int Duration = 1;

	public int DurationGain = 1;

	public PowerBoostEffect PowerBoostPrefab;

	/// <summary>
	/// Turn number at activation, compared against TurnNumber on every turn change.
	/// </summary>
	private int _turnActivated;

	/// <summary>
	/// Units hooked in Activate; null slots in the team array are skipped and never added.
	/// </summary>
	private List<UnitEntity> affectedUnits;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Protect all allies for " + (Duration + DurationGain * (skillLvl - 1)) + " turns, taking all incoming damage in their place.";
	}

	public override void Activate()
	{
		_turnActivated = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
		GameObject go = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, _unitEntity.transform.position, Quaternion.identity);
		PowerBoostEffect pwBoostEffect = go.GetComponent<PowerBoostEffect>();
		// Parented to the caster so the effect moves with it.
		go.transform.parent = _unitEntity.transform;
		pwBoostEffect.Play(_unitEntity, SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
		UnitEntity[] unitsFromTeam = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(SolvaraMonoSingleton<CoreGameManager>.Instance.GetOpposingTeamIdx(_unitEntity.TeamIndex));
		affectedUnits = new List<UnitEntity>(unitsFromTeam.Length);
		foreach (UnitEntity unitEntity in unitsFromTeam)
		{
			if (unitEntity != null)
			{
				unitEntity.BeforeDamageTarget += HandleRedirectDamage;
				unitEntity.OnRemoveFromGame += HandleRemoveListener;
				affectedUnits.Add(unitEntity);
			}
		}
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleRemoveAllListeners;
	}

	private void HandleRedirectDamage(DamageObject dmgObj)
	{
		dmgObj.Target = _unitEntity;
		// The hit point moves to the point on the caster's collider bounds nearest the attacker,
		// so effects appear on the caster.
		Vector2 damagePoint = dmgObj.Target.collider.ClosestPointOnBounds(dmgObj.Originator.transform.position);
		dmgObj.WorldPos = damagePoint;
	}

	private void HandleRemoveAllListeners()
	{
		// Duration 1, gain 1, level 3 gives 3 turns: activated on turn 5, the hooks stay until a
		// turn change sees TurnNumber 8.
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber - _turnActivated >= Duration + DurationGain * (_skillLvl - 1))
		{
			for (int i = 0; i < affectedUnits.Count; i++)
			{
				if (affectedUnits[i] != null)
				{
					// Units that already unhooked themselves are still listed; removing a handler
					// that is not attached does nothing in C#.
					affectedUnits[i].BeforeDamageTarget -= HandleRedirectDamage;
				}
			}
			affectedUnits.Clear();
			SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleRemoveAllListeners;
			if (_auraEffect != null)
			{
				_auraEffect.Deactivate();
			}
		}
	}

	private void HandleRemoveListener(UnitEntity unit)
	{
		unit.BeforeDamageTarget -= HandleRedirectDamage;
		unit.OnRemoveFromGame -= HandleRemoveListener;
	}
}
