/*
 * Strengthens a creep owner each time one of its team is removed. A counter of removals drives a
 * status sized count times the level-scaled percent, followed by a "VENGEFUL" toast. It subscribes
 * to every teammate at set-up and to each creep spawned later. Each handler call unsubscribes from
 * the unit that fired it, and the owner's own removal stops spawn tracking. A WanJiaQiu owner logs
 * an error and registers nothing.
 */
using UnityEngine;

public class BoostPercentStatsOnTeammateKilledPS: PassiveSkillBase
{
    [BitMaskAttribute(typeof(ModifierTypeEnum))]
    public ModifierTypeEnum Modifiers;
    public float BasePercentBonus = 0.1f;
    public float PercentGainPerLvl = 0.1f;

    /// <summary>
    /// Counts every removal that reaches HandleOnDeath, including the owner's own, which comes
    /// before its early return.
    /// </summary>
    private int _numOfTeammatesKilled;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format(
            "Strengthen unit's {0} by {1} for each teammate killed.",
            ModifierTypeHelper.ToString(Modifiers),
            (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _numOfTeammatesKilled = 0;

        WanJiaQiu wanJiaQiu = unitEntity as WanJiaQiu;
        if (wanJiaQiu != null)
        {
            Debug.LogError("BoostPercentStatsOnTeammateKilledPS is creep only passive");
            return;
        }

        // The owner is part of its own team list, so it is subscribed here too; its own removal is
        // what ends spawn tracking.
        UnitEntity[] units = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);

        for (int i = 0; i < units.Length; i++)
        {
            if(units[i] == null) continue;

            units[i].OnRemoveFromGame += HandleOnDeath;
        }

        SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress += HandleNewCreepsInstantiated;

    }

    private void HandleNewCreepsInstantiated(CreepUnit[] creepUnits)
    {
        for (int i = 0; i < creepUnits.Length; i++)
        {
            if(creepUnits[i] == null) continue;

            creepUnits[i].OnRemoveFromGame += HandleOnDeath;
        }
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        _numOfTeammatesKilled++;
        // Each unit fires into this handler at most once, since the subscription is dropped on the
        // first call.
        unit.OnRemoveFromGame -= HandleOnDeath;

        if (unit == _unitEntity)
        {
            SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepWhileGameInProgress -= HandleNewCreepsInstantiated;
            return;
        }

        if (_unitEntity != null)
        {

            // Passes the running total rather than the increment: two removals with 0.1 + 0.1 * (2
            // - 1) = 0.2 at level 2 give 0.4.
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, Modifiers, _unitEntity, name, _numOfTeammatesKilled*(BasePercentBonus + PercentGainPerLvl*(_skillLvl - 1)), -1);

            if (_unitEntity.transform != null)
            {
                // The toast is only created when the owner still has a transform to place it at.
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position,
                    "VENGEFUL", SolvaraColor.ElementColor1[(int) _unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int) _unitEntity.AssignedUnitData.Elem], 0.7f);
            }

        }
    }

}
