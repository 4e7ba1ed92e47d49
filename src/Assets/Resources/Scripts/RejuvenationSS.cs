/*
 * Applies a heal-over-time status to every living teammate once an aura effect on the caster has
 * finished. Activate queues ActivationCoroutine, which locks input, plays the effect and waits
 * while it runs. It then adds or refreshes a RejuvenationStatus on each unit, deactivates and
 * unlocks input.
 */
using System.Collections;

public class RejuvenationSS : SpecialSkillBase

{

	public ModifierTypeEnum StatModifier;

	public float BasePercentBonus;

	public float PercentGainPerLvl = 10f;

	public int Duration = 3;

	/// <summary>
	/// Passed to the status as useOriginatorStats; it also selects which description wording is
	/// shown.
	/// </summary>
	public bool UseCasterStats;



	public RejuvenationEffect RejuvenationAuraPrefab;



	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		if (!UseCasterStats)

		{

			return "Heal all teammates for " + ((BasePercentBonus + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of each unit's "

				+ ModifierTypeHelper.ToString(StatModifier) + " each turn, for "

				+ Duration + (Duration > 1 ? " turns." : " turn.");

		}

		else

		{

			return "Heal all teammates for " + ((BasePercentBonus + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of this unit's "

				+ ModifierTypeHelper.ToString(StatModifier) + " each turn, for "

				+ Duration + (Duration > 1 ? " turns." : " turn.");

		}

	}



	public override void Activate()

	{

		base.Activate();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());

	}



	IEnumerator ActivationCoroutine()

	{

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;



		// The pool is created at activation, just before its first spawn, rather than in Init.
		ObjectPoolManager.CreatePool(RejuvenationAuraPrefab.gameObject, 1, false);



		UnityEngine.GameObject go = ObjectPoolManager.InstantiateGO(RejuvenationAuraPrefab.gameObject, _unitEntity.transform.position, UnityEngine.Quaternion.identity);

		go.transform.parent = _unitEntity.transform;

		RejuvenationEffect rejuvAuraEffect = go.GetComponent<RejuvenationEffect>();

		rejuvAuraEffect.Play(_unitEntity);

		// Polls the effect once per fixed step until it reports that it has stopped.
		while (rejuvAuraEffect.IsRunning)

		{

			yield return null;

		}



		UnitEntity[] userUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

		for (int i = 0; i < userUnits.Length; i++)

		{

			if (userUnits[i] != null)

			{

				// Statuses are found by skill name and caster, so recasting refreshes the
				// percentage, Duration and Remaining rather than stacking.
				RejuvenationStatus status = userUnits[i].StatusControl.Find<RejuvenationStatus>(this.name, _unitEntity);

				if (status == null)

				{

					status = new RejuvenationStatus();

					status.Name = this.name;

					// For example, base 0.1, gain 0.02 and level 2 give 0.12 of the chosen stat
					// per turn.
					status.RejuvenationPercent = BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1);

					status.Duration = Duration;

					status.StatModifier = StatModifier;

					status.useOriginatorStats = UseCasterStats;

					userUnits[i].StatusControl.Add(status, _unitEntity);

				}

				else

				{

					status.RejuvenationPercent = BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1);

					status.Duration = Duration;

					status.Remaining = status.Duration;

				}

			}

		}



		Deactivate();



		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

	}

}
