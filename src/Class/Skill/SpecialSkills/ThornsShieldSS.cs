using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class ThornsShieldSS : SpecialSkillBase 
{
	#region Inspector Fields
	/// <summary>
	/// % amount of thorns damage received (e.g. 50% of the damage taken will be given back to the unit that attacked it as true dmg)
	/// </summary>
	public float Percentage;
	public float PercentGainPerLvl;
	public int Duration = 1;
	public PowerBoostEffect PowerBoostPrefab;
	#endregion

	public override string GetDescription (int skillLvl, bool creepVersion = false)
	{
		if (creepVersion)
		{
			return "An ally gains 'Thorns' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", reflecting " + (Percentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " damage back at its foe.";
		}
		return "Active unit gains 'Thorns' status for " + Duration + (Duration > 1 ? " turns" : " turn") + ", reflecting " + (Percentage + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " damage back at its foe.";
	}

	public override void Activate ()
	{
		base.Activate ();
		CoreGameFixedUpdateController.Instance.AddFixedEnumerator (ActivationCoroutine ());
	}

	IEnumerator ActivationCoroutine ()
	{
		float t = 0;
		UnitEntity target = null;
		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
		if (userUnit != null) // this is a user unit using the skill, so their target is automatically the active unit
		{
			target = CoreGameManager.Instance.CurActivePlayerUnit;

			CoreGameInputController.Instance.EnableUserInput = false;
		}
		else // this is a creep unit using the skill, its target is automatically @ the start of the turn
		{
			var targets = CoreGameManager.Instance.GetUnitsFromTeam (_unitEntity.TeamIndex);
			
			// create list
			List<UnitEntity> nonNullTargets = new List<UnitEntity>();
			bool containsBoss = false;
			for (int i = 0; i < targets.Length; ++i)
			{
				if (targets [i] == null)
					continue;
				
				var targetCreep = targets [i] as CreepUnit;
				// if is targetting boss, we'll automatically override all other targets, and ONLY target the boss
				if (targetCreep.IsBoss)
				{
					if (!containsBoss)
						nonNullTargets.Clear (); // if we haven't added boss to our list of targets, we clear the target list and ONLY target the boss
					
					containsBoss = true;
					nonNullTargets.Add (targetCreep);
				}
				else if (!containsBoss)
				{
					nonNullTargets.Add (targetCreep);
				}
			}
			
			// so now it will sort by bosses (ming), then by closest HP x/x2 ratio
			nonNullTargets.Sort ((UnitEntity x, UnitEntity y) =>
			{
				int hpCompare = y.TotMing.CompareTo (x.TotMing);
				// Yield better target
				if (hpCompare != 0)
					return hpCompare; 
				// if both targets have the same Hp, we check their HP ratio instead, and give the target with a HP ratio that is closer to 67% priority
				return Mathf.Abs (((float)x.CurHp / (float)x.TotMing) - 0.67f).CompareTo (Mathf.Abs (((float)y.CurHp / (float)y.TotMing) - 0.67f));
			});
			
			if (nonNullTargets.Count > 0)
				target = nonNullTargets [0];
		}

		if (target == null)
			yield break;

		if (target != _unitEntity) // if targets aren't the same, transfer the effect over
		{
			_auraEffect.TransferToUnitTween (target);

			t = 0;
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}

		ThornsStatus status = target.StatusControl.Find<ThornsStatus> (name, _unitEntity);
		if (status == null)
		{
			status = new ThornsStatus ();
			status.Name = name;
			float percent = Percentage + PercentGainPerLvl * (_skillLvl - 1);
			status.ReflectPercent = percent;
			status.Duration = Duration;
			target.StatusControl.Add (status, _unitEntity);	
		}
		else
		{
			status.Duration = Duration;
			status.Remaining = Duration;
		}

		// particle effect
		var effectGO = ObjectPoolManager.InstantiateGO (PowerBoostPrefab.gameObject, target.transform.position, Quaternion.identity);
		var effect = effectGO.GetComponent <PowerBoostEffect> ();
		effectGO.transform.parent = target.transform;
		effect.Play (target, SolvaraColor.ElementColor2 [(int)_unitEntity.AssignedUnitData.Elem]);
		float effectDuration = effect.AuraParticleSys.duration;

		t = 0;
		while (t <= effectDuration)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}
		// deactivate skill
		Deactivate ();
		if (userUnit != null) // this is a user when using the skill, so we should re-enabling user input
			CoreGameInputController.Instance.EnableUserInput = true;
	}
}
