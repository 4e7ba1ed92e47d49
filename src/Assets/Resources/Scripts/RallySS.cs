/*
 * Grants every living teammate a timed percentage boost to the chosen modifiers and plays a visual
 * effect on each. Activate queues ActivationCoroutine, which locks user input and plays the aura
 * transfer to all allies. After that finishes, it applies the status and effect to each unit,
 * deactivates, and waits for the effect before unlocking input.
 */
using System.Collections;

using UnityEngine;



public class RallySS : SpecialSkillBase

{

	[BitMask(typeof(ModifierTypeEnum))]

	public ModifierTypeEnum Modifiers;



	public float BasePercent;

	public float PercentGainPerLvl = 10f;

	public int Duration = 1;

	public PowerBoostEffect PowerBoostPrefab;



	public override void Init(UnitEntity unitEntity, int skillLvl)

	{

		base.Init(unitEntity, skillLvl);

		// Prepares five pooled boost effects for the per-unit spawns in the coroutine.
		ObjectPoolManager.CreatePool(PowerBoostPrefab.gameObject, 5, false);

	}



	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		return "All teammates gain " + ((BasePercent + PercentGainPerLvl * (skillLvl - 1))).ToString("#0.#%") + " " + ModifierTypeHelper.ToString(Modifiers) + " for " + Duration + (Duration > 1 ? " turns." : " turn.");

	}

	

	public override void Activate()

	{

		base.Activate();

		SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivationCoroutine());

	}

	

	IEnumerator ActivationCoroutine()

	{

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		float t = 0f;

		_auraEffect.TransferToAllAllyTween();

		t = 0f;

		// Waits 1.5 times the transfer tween's length, counted in fixed timesteps.
		while (t <= UnitEntitySSAuraAnimationEffect.TransferTweenDuration * 1.5f)

		{

			yield return null;

			t += Time.fixedDeltaTime;

		}



		float effectDuration = 0f;

		UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);

		for (int i = 0; i < units.Length; i++)

		{

			if (units[i] != null)

			{

				// Status strength is BasePercent + PercentGainPerLvl × (level − 1). The effect
				// uses the caster's element colour, not the target's.
				ModifierTypeHelper.SetStatusOnTarget(units[i], Modifiers, _unitEntity, this.name, BasePercent + PercentGainPerLvl * (_skillLvl - 1), Duration);



				GameObject effectGO = ObjectPoolManager.InstantiateGO(PowerBoostPrefab.gameObject, units[i].transform.position, Quaternion.identity);

				PowerBoostEffect effect = effectGO.GetComponent<PowerBoostEffect>();

				effectGO.transform.parent = units[i].transform;

				effect.Play(units[i], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);

				// Only the last spawned effect's particle duration is kept. With no living
				// teammates it stays 0, and the final wait lasts a single step.
				effectDuration = effect.AuraParticleSys.duration;

			}

		}



		Deactivate();

		t = 0f;

		while (t <= effectDuration)

		{

			yield return null;

			t += Time.fixedDeltaTime;

		}

		

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;

	}

}
