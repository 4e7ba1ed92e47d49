/*
 * Adds a flat bonus to the chosen stats of teammates, optionally only those of listed elements. It
 * runs once at set-up and, for creep owners, again for creeps spawned while the game is in
 * progress. When a creep owner leaves the game, HandleOnDeath walks the current team, subtracts
 * the same amount, clears AffectedByAura and stops listening for spawns. ProcessUnits and
 * HandleOnDeath compute the bonus with the same formula, so what one adds the other takes back.
 */
using UnityEngine;

public class AuraAddFixedStatsPS: AuraPassiveSkillBase
{
    /// <summary>
    /// Bit mask: each of ATK, DEF, SPD, REC and HP that is set receives the bonus independently.
    /// </summary>
    [BitMaskAttribute(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    /// <summary>
    /// Null or empty means every teammate qualifies; otherwise a unit's element must be in this
    /// list.
    /// </summary>
    public ElementEnum[] AffectedElements;
    public int BaseBonus = 5;
    public int GainPerLvl = 1;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (AffectedElements != null && AffectedElements.Length > 0)
        {
            return string.Format("All {0} type teammates gain {1} {2}.",
                ElementEnumHelper.ToString(AffectedElements),
                (BaseBonus + GainPerLvl * (skillLvl - 1)).ToString("n0"),
                ModifierTypeHelper.ToString(Modifiers));
        }
        else
        {
            return string.Format("All teammates gain {0} {1}.", (BaseBonus + GainPerLvl * (skillLvl - 1)).ToString("n0"),
                ModifierTypeHelper.ToString(Modifiers));
        }
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
        ProcessUnits(units);

        // Only creep owners track their own removal and mid-game spawns; for any other owner the
        // bonus is applied once here and never subtracted.
        CreepUnit creep = unitEntity as CreepUnit;
        if (creep != null)
        {
            creep.OnRemoveFromGame += HandleOnDeath;
            SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress += HandleNewCreepsInstantiated;
        }
    }

    private void HandleNewCreepsInstantiated(CreepUnit[] creepUnits)
    {
        ProcessUnits(creepUnits);
    }

    /// <summary>
    /// Works on the team as it is at removal time, with the same null and element filters that
    /// ProcessUnits uses.
    /// </summary>
    private void HandleOnDeath(UnitEntity unit)
    {
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(_unitEntity.TeamIndex);
        int bonus = BaseBonus + GainPerLvl*(_skillLvl - 1);

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] == null) continue;

            if (AffectedElements != null && AffectedElements.Length > 0 && !ElementEnumHelper.Contains(AffectedElements, units[i].AssignedUnitData.Elem))
                continue;

            // Clearing the flag lets a WanJiaQiu take an aura bonus again the next time
            // ProcessUnits reaches it.
            units[i].StatusControl.Parameters.AffectedByAura = false;

            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.ATK))
            {
                units[i].StatusControl.Parameters.AtkBonus -= bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.DEF))
            {
                units[i].StatusControl.Parameters.DmgReduction -= bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.SPD))
            {
                units[i].StatusControl.Parameters.SpdBonus -= bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.REC))
            {
                units[i].StatusControl.Parameters.RecBonus -= bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.HP))
            {
                units[i].StatusControl.Parameters.HpBonus -= bonus;
            }
        }

        SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress -= HandleNewCreepsInstantiated;
    }

    private void ProcessUnits(UnitEntity[] units)
    {
        // Example with the defaults at level 3: 5 + 1 * (3 - 1) = 7 is added to each selected
        // stat.
        int bonus = BaseBonus + GainPerLvl*(_skillLvl - 1);

        for (int i = 0; i < units.Length; i++)
        {
            if (units[i] == null) continue;

            if (AffectedElements != null && AffectedElements.Length > 0 && !ElementEnumHelper.Contains(AffectedElements, units[i].AssignedUnitData.Elem))
                continue;
            
            // A WanJiaQiu carries an AffectedByAura flag. The first aura to reach it sets the flag
            // and applies its bonus, and any later pass finds the flag set and skips the unit, so
            // it holds one aura bonus while the flag stays set. Other unit types have no such
            // check and gain the bonus on every pass.
            WanJiaQiu wanJiaQiu = units[i] as WanJiaQiu;
            if (wanJiaQiu != null)
            {
                if (wanJiaQiu.StatusControl.Parameters.AffectedByAura == false)
                {
                    wanJiaQiu.StatusControl.Parameters.AffectedByAura = true;
                }
                else
                {
                    continue;
                }
            }

            if(ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.ATK))
            {
                units[i].StatusControl.Parameters.AtkBonus += bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.DEF))
            {
                // DEF is applied to DmgReduction rather than to a defence value.
                units[i].StatusControl.Parameters.DmgReduction += bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.SPD))
            {
                units[i].StatusControl.Parameters.SpdBonus += bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.REC))
            {
                units[i].StatusControl.Parameters.RecBonus += bonus;
            }
            if (ModifierTypeHelper.Contains(Modifiers, ModifierTypeEnum.HP))
            {
                units[i].StatusControl.Parameters.HpBonus += bonus;
            }
        }
    }
}
