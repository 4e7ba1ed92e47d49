/*
 * At the end of each of the owning unit's turns, damages every living non-boss unit on the
 * opposing team by a level-scaled fraction of its current HP. These damage objects carry no
 * originator, so reflection skills that need an attacker ignore them.
 */
using UnityEngine;

public class WrathOfTheGodsPS : PassiveSkillBase
{
    public float PercentToReduceHealth;
    public float PercentGain;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Reduce the health of all non-boss enemies by " + (PercentToReduceHealth + (PercentGain * (skillLvl - 1))).ToString("#0.#%") + " of their current health each turn.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        unitEntity.AfterTurnEnds += a =>
        {
            UnitEntity[] oppositeUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx(unitEntity.TeamIndex));
            for (int i = 0; i < oppositeUnits.Length; ++i)
            {
                // Empty team slots are null.
                if (oppositeUnits[i] == null) //if null
                    continue;

                CreepUnit c = oppositeUnits[i] as CreepUnit;
                if (c != null && c.IsBoss) //ignore bosses
                    continue;

                DamageObject dmgObj = new DamageObject();
                dmgObj.WorldPos = oppositeUnits[i].transform.position;
                dmgObj.Originator = null; //no originator
                dmgObj.Target = oppositeUnits[i];
                dmgObj.Element = oppositeUnits[i].AssignedUnitData.Elem;
                // The damage is based on current HP, so each later turn hits for less. For
                // example, 500 HP at 5% gives 25 before FloatToInt, and the 475 HP left then gives
                // 23.75.
                dmgObj.OriginalDmg = (oppositeUnits[i].CurHp * (PercentToReduceHealth + (PercentGain * (skillLvl - 1)))).FloatToInt();
                dmgObj.AdditionalDmg = 0;
                oppositeUnits[i].DealDamageToTargetInDmgObj(dmgObj);
            }
        };
    }
}
