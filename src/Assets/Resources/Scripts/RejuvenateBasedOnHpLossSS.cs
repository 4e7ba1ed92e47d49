/*
 * Gives one unit a heal-over-time whose strength grows with how much HP it has lost. A player
 * caster targets the currently active player unit. A creep caster picks an ally, preferring
 * bosses, then the highest TotMing, then the HP ratio closest to 0.67. The coroutine plays the
 * aura transfer if the target is another unit, computes the capped percentage, and adds or
 * refreshes a RejuvenationStatus keyed by this skill's name and caster. It then plays an effect
 * and waits for it before deactivating.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RejuvenateBasedOnHpLossSS : SpecialSkillBase
{
	public ParticleAnimationEffect RejuvenationEffect;
	public float BasePercentBonusPerUnit = 0.01f;
	public float PercentGainPerUnitPerLvl = 0.002f;
	public float MaxBonus = 0.05f;
	public float HpLossUnit = 0.05f;
	public int Duration = 1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		if (creepVersion)
		{
			return "An ally recovers " + ((BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (skillLvl - 1))).ToString("#0.#%")
				+ " of its REC as HP for every " + HpLossUnit.ToString("#0.#%")
				+ " HP lost, every turn, for " + Duration + (Duration > 1 ? " turns." : " turn.")
				+ " Capped at " + MaxBonus.ToString("#0.#%") + ".";
		}
		else
		{
			return "Active unit recovers " + ((BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (skillLvl - 1))).ToString("#0.#%")
				+ " of its REC as HP for every " + HpLossUnit.ToString("#0.#%")
				+ " HP lost, every turn, for " + Duration + (Duration > 1 ? " turns." : " turn.")
				+ " Capped at " + MaxBonus.ToString("#0.#%") + ".";
		}
	}



	public override void Activate()
	{
		base.Activate();
		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());
	}

	IEnumerator ActivationCoroutine()
	{
		float t = 0f;
		UnitEntity target = null;

		// Acquire target
		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;
		if (userUnit != null)
		{
			target = SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit;
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		}
		else
		{
			UnitEntity[] targets = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
			List<UnitEntity> nonNullTargets = new List<UnitEntity>();
			// Once a boss is seen, the list is cleared of earlier non-bosses and only bosses are
			// added afterwards, so bosses shut out ordinary creeps.
			bool containsBoss = false;
			for (int i = 0; i < targets.Length; i++)
			{

				if (targets[i] == null)
					continue;

				CreepUnit targetCreep = targets[i] as CreepUnit;
				if (targetCreep.IsBoss)
				{
					if (!containsBoss)
						nonNullTargets.Clear();

					containsBoss = true;
					nonNullTargets.Add(targetCreep);
				}
				else if (!containsBoss)
				{
					nonNullTargets.Add(targetCreep);
				}
			}


			// Sorts by TotMing, highest first. Ties go to the unit whose CurHp/TotMing is nearest
			// 0.67; for example, 0.7 (diff 0.03) comes ahead of 0.5 (diff 0.17).
			nonNullTargets.Sort(delegate (UnitEntity x, UnitEntity y)
			{
				int ming = y.TotMing.CompareTo(x.TotMing);
				if (ming != 0)
					return ming;

				float xDiff = Mathf.Abs((float)x.CurHp / (float)x.TotMing - 0.67f);
				float yDiff = Mathf.Abs((float)y.CurHp / (float)y.TotMing - 0.67f);
				return xDiff.CompareTo(yDiff);
			});

			if (nonNullTargets.Count > 0)
				target = nonNullTargets[0];
		}

		// Nothing is applied when no target was found.
		if (target == null)
			yield break;

		if (target != _unitEntity)
		{
			_auraEffect.TransferToUnitTween(target);
			t = 0f;
			while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)
			{
				yield return null;
				t += Time.fixedDeltaTime;
			}
		}


		

		// Player casters measure HP loss against their team's max HP rather than against the
		// target's own TotMing.
		int totalHp = target.TotMing;
		if (userUnit != null)
		{
			if (userUnit.TeamIndex == 1)
			{
				totalHp = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP;
			}
			else
			{
				totalHp = SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP;
			}
		}

		// The per-step rate is multiplied by the number of whole HpLossUnit steps lost (the int
		// cast truncates), then clamped between one step's rate and MaxBonus. For example, with
		// rate 0.01, HpLossUnit 0.05 and 880 of 1000 HP, the loss is 0.12, which is 2.4 steps,
		// truncated to 2, giving 0.02. With no loss, the lower clamp still yields 0.01.
		float percent = (BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (_skillLvl - 1)) * (int)((1f - ((float)target.CurHp / (float)totalHp)) / HpLossUnit);
		percent = Mathf.Clamp(percent, (BasePercentBonusPerUnit + PercentGainPerUnitPerLvl * (_skillLvl - 1)), MaxBonus);

		// An existing status from this caster and skill is refreshed in place, with Remaining
		// reset, instead of stacking a second one.
		RejuvenationStatus status = target.StatusControl.Find<RejuvenationStatus>(this.name, _unitEntity);
		if (status == null)
		{
			status = new RejuvenationStatus();
			status.Name = this.name;
			status.RejuvenationPercent = percent;
			status.Duration = Duration;
            // New statuses heal from REC with useOriginatorStats turned off, rather than taking
            // that flag from a setting.
            status.StatModifier = ModifierTypeEnum.REC;
            status.useOriginatorStats = false;
            target.StatusControl.Add(status, _unitEntity);
		}
		else
		{
			status.RejuvenationPercent = percent;
			status.Duration = Duration;
            status.Remaining = Duration;
		}

		GameObject effectGO = ObjectPoolManager.InstantiateGO(RejuvenationEffect.gameObject, target.transform.position, Quaternion.identity);
		ParticleAnimationEffect effect = effectGO.GetComponent<ParticleAnimationEffect>();
		effectGO.transform.parent = target.transform;
		effect.Activate();

		float effectDuration = effect.Duration;
		t = 0f;
		while (t <= effectDuration)
		{
			yield return null;
			t += Time.fixedDeltaTime;
		}

		Deactivate();
		// Input is re-enabled only for player casters, since only they disabled it.
		if (userUnit != null)
		{
			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		}
	}
}
