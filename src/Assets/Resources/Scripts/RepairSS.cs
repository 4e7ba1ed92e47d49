/*
 * Heals with a percentage of the caster's TotHuiFu. A WanJiaQiu caster heals itself and gains a
 * timed ATK status. Any other caster heals a randomly chosen ally flagged Machine. Each path that
 * applies a heal finishes through a delayed callback queued on the fixed-update controller.
 */
using System.Collections.Generic;

using UnityEngine;



public class RepairSS : SpecialSkillBase

{

	public float BasePercentage;

	public float PercentGainPerLvl = 10f;

	public float StatPercentIncrease;

	public int Duration;



	UnityRandom _rand;



	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		if (creepVersion)

		{

			return "Unit heals itself or an ally 'Machine' for " + ((BasePercentage + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of its REC.";

		}

		else

		{

			return "Unit heals itself for " + ((BasePercentage + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " of its REC and gains " + StatPercentIncrease.ToString("#0.#%") + " ATK for " + Duration + (Duration > 1 ? " turns." : " turn.");

		}

	}



	public override void Init(UnitEntity unitEntity, int skillLvl)

	{

		base.Init(unitEntity, skillLvl);

		// Seeded from the caster's UGongJi value; it is used only to choose the Machine ally.
		_rand = new UnityRandom(unitEntity.UGongJi);

	}



	public override void Activate()

	{

		base.Activate();

		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;

		if (userUnit)

		{

			SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

			// The heal is TotHuiFu × (BasePercentage + PercentGainPerLvl × (level − 1)), converted
			// by Utility.FloatToInt. For example, 200 × 0.3 gives 60.
			int hp = Utility.FloatToInt(_unitEntity.TotHuiFu * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));

			_unitEntity.RecoverHealth(_unitEntity, this, hp);

			ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, this.name, StatPercentIncrease, Duration);

			_auraEffect.TransferToUnitTween(_unitEntity);



			// Input returns and the skill deactivates 1.5 × TransferTweenDuration later, which
			// leaves time for the aura tween to play.
			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, delegate

			{

				SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

				Deactivate();

				return;

			}));

		}

		else

		{

			UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

			List<UnitEntity> machines = new List<UnitEntity>();

			for (int i = 0; i < units.Length; i++)

			{

				if (units[i] != null && units[i].StatusControl.Parameters.Machine)

				{

					machines.Add(units[i]);

				}

			}



			UnitEntity target = null;

			// Starts the scan at a random index and wraps around with the modulo. Because the list
			// holds only non-null units, the first one examined is taken.
			int offsetFirstIndex = _rand.Range(0, machines.Count);

			for (int i = 0; i < machines.Count; i++)

			{

				int index = (i + offsetFirstIndex) % machines.Count;

				if (target == null && machines[index] != null)

				{

					target = machines[index];

					break;

				}

			}



			// With no Machine ally, the method returns without healing or queuing the callback.
			if (target == null)

				return;



			_auraEffect.TransferToUnitTween(target);

			int hp = Utility.FloatToInt(_unitEntity.TotHuiFu * (BasePercentage + PercentGainPerLvl * (_skillLvl - 1)));

			// The amount comes from the caster's TotHuiFu, not the target's.
			target.RecoverHealth(_unitEntity, this, hp);

			SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f, delegate

			{

				Deactivate();

				return;

			}));

		}

	}

}
