/*
 * Adds speed to a WanJiaQiu caster each time one of its strikes hits, up to NumRebounds times per
 * activation. Activate resets the counter and subscribes to AfterStrikeHit, and Deactivate
 * unsubscribes.
 */
using UnityEngine;



public class SecondWindSS : SpecialSkillBase

{

	public float BaseSpdPercentBonus;

	public float PercentGainPerLvl = 10f;

	public int NumRebounds = 1;

	private int _count;





	public override string GetDescription(int skillLvl, bool creepVersion = false)

	{

		return (BaseSpdPercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")+ " of Initial Speed is added after each enemy ricochet (Max. 5 times).";

	}



	public override void Activate()

	{

		base.Activate();

		_count = 0;

		_unitEntity.AfterStrikeHit += HandleCollisionWithEnemyUnit;

	}



	public override void Deactivate()

	{

		_unitEntity.AfterStrikeHit -= HandleCollisionWithEnemyUnit;

		base.Deactivate();

	}



	void HandleCollisionWithEnemyUnit(DamageObject dmgObj)

	{

		WanJiaQiu userUnit = _unitEntity as WanJiaQiu;

		if (userUnit == null)

		{

			return;

		}



		if (_count < NumRebounds)

		{

			_count += 1;

			// Each boost adds the level-scaled percentage through AddVelocityMultBasedOnMax. Other
			// casters return before the counter is touched.
			userUnit.AddVelocityMultBasedOnMax(BaseSpdPercentBonus + PercentGainPerLvl * (_skillLvl - 1));

		}

	}

}
