/*
 * Gives the unit a level-scaled chance to cancel negative statuses as they are applied. It does
 * this by zeroing their duration in the status controller's before-add event. The toast reads
 * RESISTANT for boss creeps and SLIPPERY GOO otherwise.
 */
using UnityEngine;

public class SlipperyGooPS : PassiveSkillBase
{
    public float ChanceToAvoid;
    public float ChanceGain;

    UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("{0} chance to avoid negative status effects.",
            (ChanceToAvoid + ChanceGain*(skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.StatusControl.BeforeAddingStatus += obj =>
        {
            // The roll happens before the negative check, so every incoming status, positive ones
            // included, uses up one value from the seeded stream.
            if (_random.Range(0f, 1f) < ChanceToAvoid + ChanceGain*(skillLvl - 1))
            {
                if (obj.BuffType == StatusData.BuffTypeEnum.Negative)
                {
                    // Setting the duration to 0 before the status is added is how this handler
                    // cancels it.
                    obj.Duration = 0;
                    CreepUnit creepUnit = unitEntity as CreepUnit;
                    if (creepUnit != null && creepUnit.IsBoss)
                    {
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "RESISTANT",
                            SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                    }
                    else
                    {
                        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "SLIPPERY GOO",
                            SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                    }
                }
            }
        };
    }
}
