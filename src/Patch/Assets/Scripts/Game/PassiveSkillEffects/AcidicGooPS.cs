/*
 * Raises damage on repeated strikes against the same target within one turn, for player units
 * only. A dictionary counts hits per target and is cleared on every turn change. The turn handler
 * is removed when the unit leaves the game.
 */
using System.Collections.Generic;

using UnityEngine;

public class AcidicGooPS : PassiveSkillBase
{
	public float PercentDmgIncrease = 2f;
	public float PercentGainPerLvl = 0.2f;

	Dictionary<UnitEntity, int> _creepsHitInTurn = new Dictionary<UnitEntity, int>();
	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return "Subsequent strikes on the same enemy during a turn will deal " + (PercentDmgIncrease + PercentGainPerLvl  * (skillLvl - 1)).ToString("#0.#%") + " more damage than the previous strike.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);

		WanJiaQiu user = unitEntity as WanJiaQiu;
		// Creep owners only log an error and get no effect.
		if (user == null)
		{
			Debug.LogError("AcidicGooPS is User unit only skill");
			return;
		}

		user.BeforeStrikeHit += delegate(DamageObject obj)
		{
			if (!_creepsHitInTurn.ContainsKey(obj.Target))
			{
				// The first strike on a target only records the target and adds no bonus.
				_creepsHitInTurn.Add(obj.Target, 1);
			}
			else
			{
				// The bonus scales with the number of earlier strikes, and it applies to the
				// current damage, which includes bonuses already added. With a 0.1 factor, the
				// second strike adds 10 percent and the third adds 20 percent.
				obj.AdditionalDmg += Utility.FloatToInt((obj.OriginalDmg + obj.AdditionalDmg) * (_creepsHitInTurn[obj.Target] * (PercentDmgIncrease + PercentGainPerLvl * (skillLvl - 1))));
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos,"ACIDIC GOO",SolvaraColor.ElementColor1[(int)obj.Originator.AssignedUnitData.Elem],SolvaraColor.ElementColor2[(int)obj.Originator.AssignedUnitData.Elem],0.7f);
				_creepsHitInTurn[obj.Target]++;
			}
		};

		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged += HandleOnTurnChanged;
		unitEntity.OnRemoveFromGame += HandleOnDeath;
	}

	void HandleOnTurnChanged()
	{
		_creepsHitInTurn.Clear();
	}

	void HandleOnDeath(UnitEntity unit)
	{
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
		_unitEntity.OnRemoveFromGame -= HandleOnDeath;
	}
}
