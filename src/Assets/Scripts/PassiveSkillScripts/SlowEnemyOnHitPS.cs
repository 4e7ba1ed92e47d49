/*
 * After each strike, a successful level-scaled roll delays one enemy's attack. A creep gets one
 * more cooldown turn on a random attack skill, and a WanJiaQiu needs one more turn before its
 * special skill is usable. Targets slowed this turn go into a list, so each is slowed at most once
 * per turn. The list is cleared when this unit's turn ends.
 */
using UnityEngine;
using System.Collections.Generic;

public class SlowEnemyOnHitPS : PassiveSkillBase
{
	public float PercentChance = 20f;
	public float ChanceGain = 3f;

    UnityRandom _random;
    List<UnitEntity> _slowedUnits = new List<UnitEntity>();

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
        return ((skillLvl - 1) * ChanceGain + PercentChance).ToString("#0.#%") + " chance to slow down 1 enemy attack by 1 turn upon striking.";

	}

    public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);

	    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.AfterStrikeHit += obj =>
            {
                if (_random.Range(0f, 1f) < PercentChance + ChanceGain * (skillLvl - 1))
                {
                    //1 per turn only
                    if (_slowedUnits != null && _slowedUnits.Contains(obj.Target)) { return; }
                    _slowedUnits.Add(obj.Target);

                    CreepUnit creepUnit = obj.Target as CreepUnit;

                    if (creepUnit)
                    {
                        // Picks one attack slot at random from the seeded stream.
                        int index = _random.Range(0, creepUnit.FSSkills.Length);

                        // A slot whose cooldown already exceeds its base cooldown is left alone
                        // and no toast is shown. The target still counts as slowed for this turn.
                        if (creepUnit.AttackSkillsCooldown[index] > creepUnit.AssignedCreepUnitData.FS[index].Cd)
                        {
                            return;
                        }
                        creepUnit.IncreaseAtkCd(1, index);
                    }
                    else
                    {
                        WanJiaQiu userUnit = obj.Target as WanJiaQiu;

                        if (userUnit)
                        {
                            userUnit.SpecialSkillTurnsBeforeUsable++;
                        }
                    }
                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "SLOW", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.8f);

                }
            };

        unitEntity.AfterTurnEnds += a =>
            {
                _slowedUnits.Clear();
            };
    }
}
