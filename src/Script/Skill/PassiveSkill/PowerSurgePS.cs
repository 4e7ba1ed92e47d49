/*
 * Grants a creep a level-scaled ATK boost on itself for Duration turns each time it is about to be
 * healed by a Repair skill. Init subscribes to the creep's BeforeRecoverHp event, and the handler
 * filters by the type of the healing skill.
 */
using UnityEngine;

public class PowerSurgePS : PassiveSkillBase 
{
    public float BasePercentBoost = 10;
    public float PercentGainPerLvl = 1;
    public int Duration = 2;

    private Job _removeDelegates;
    
    public override string GetDescription(int skillLvl, bool creepVersion = false) {
        
        return "When this unit is repaired, it receives a " + (BasePercentBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " boost to its ATK for " + Duration + (Duration > 1 ? " turns." : " turn.");
    }
    
    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        CreepUnit cu = unitEntity as CreepUnit;
        // Non-creep units log an error and get no handler.
        if(cu == null)
        {
            Debug.LogError("This skill is only allowed for Creeps");
            return;
        }
        
        cu.BeforeRecoverHp += HandleBeforeRecoverHp;

    }

    private void HandleBeforeRecoverHp(SkillBase skill, int healAmt)
    {
        // Heals from any other skill are ignored, and healAmt has no effect on the size of the
        // boost.
        if((skill as RepairSS) != null)
        {
            // The unit is both target and source of the boost; with a 0.1 base and 0.01 per level
            // it is 0.13 at level 4.
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, name, BasePercentBoost + PercentGainPerLvl * (_skillLvl - 1), Duration);
            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "POWER SURGE", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);
        }
    }
}
