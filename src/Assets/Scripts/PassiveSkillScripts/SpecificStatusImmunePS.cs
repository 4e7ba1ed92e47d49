/*
 * Makes the unit ignore any status that matches the configured bit mask, by setting its duration
 * to 0 in the status controller's before-add event. Unlike the chance-based skills, this one has
 * no roll.
 */
using UnityEngine;

public class SpecificStatusImmunePS : PassiveSkillBase
{
    [BitMask(typeof (StatusTypeEnum))]
    public StatusTypeEnum StatusType;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Unit is immune to {0}.", StatusTypeHelper.ToString(StatusType));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        unitEntity.StatusControl.BeforeAddingStatus += HandleBeforeAddingStatus;
    }

    void HandleBeforeAddingStatus(StatusData status)
    {
        if (StatusTypeHelper.Contains(status, StatusType))
        {
            status.Duration = 0;
        }
    }
}
