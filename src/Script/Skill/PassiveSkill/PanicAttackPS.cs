/*
 * Adds a damage bonus to this unit's outgoing hits while its team's current health is below a
 * level-scaled fraction of its maximum. Init checks the team index once and subscribes a
 * BeforeDamageTarget handler. On each hit that handler reads the matching team's HP totals from
 * CoreGameManager.
 */
using UnityEngine;

public class PanicAttackPS : PassiveSkillBase
{
    public float PercentageToActivate;
    public float PercentGain;
    public float PercentAtkIncrease;
    
    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        // Only the threshold scales with level; the damage increase is shown unscaled, just as it
        // is applied.
        return "When the team's health is under " + (PercentageToActivate + PercentGain * (skillLvl - 1)).ToString("#0.#%") + ", this unit's damage is increased by " + (PercentAtkIncrease).ToString("#0.#%") + ".";
    }
    
    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
	// Units on a team other than 1 or 2 get no handler at all.
	if (unitEntity.TeamIndex == 1)
	{
            unitEntity.BeforeDamageTarget += (DamageObject obj) =>
	    {
	        // The float cast keeps the ratio fractional: 300 of 1000 HP gives 0.3, which activates
	        // against a 0.35 threshold.
	        if ((float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1))
	        {
		    // The bonus is taken from OriginalDmg, so 200 original damage at 0.25 adds 50 whatever
		    // other additions are already on the hit.
		    obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * PercentAtkIncrease); 
                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
	        }
	    };
        }
	else if (unitEntity.TeamIndex == 2)
	{
            unitEntity.BeforeDamageTarget += (DamageObject obj) =>
	    {
	        if ((float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1))
	        {
		    obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * PercentAtkIncrease); 
                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
	        }
	    };
	}
    }
}
