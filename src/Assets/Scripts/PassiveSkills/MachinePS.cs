/*
 * Marks the owner as Machine and cuts the duration of Fester, Poison, Bleed and Rejuvenation
 * statuses to zero before they are added. After a heal from RepairSS, it rolls a seeded chance to
 * heal again by HealPercentIncrease of that amount.
 */
using UnityEngine;

public class MachinePS : PassiveSkillBase
{
    public float BasePercentChance;
    public float PercentGainPerLvl;
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Unit can only be healed by 'Repair' with a " + (BasePercentChance + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " chance to increase healing done by " + HealPercentIncrease.ToString("#0.#%") + " and is immune to Poison, Bleed and Fester effects.";
    }

    public float HealPercentIncrease;

    private UnityRandom _random;

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        unitEntity.StatusControl.Parameters.Machine = true;

        unitEntity.AfterRecoverHp += HandleAfterRecoverHp;
        unitEntity.StatusControl.BeforeAddingStatus += HandleBeforeAddingStatus;
    }

    
    private void HandleAfterRecoverHp(SkillBase skill, int healAmt)
    {
        // Only heals whose source skill is a RepairSS can trigger the bonus.
        if (skill as RepairSS != null && _random.Range(0f, 1f) < BasePercentChance + PercentGainPerLvl * (_skillLvl - 1))
        {
            CoreGameFixedUpdateController.Instance.AddFixedEnumerator(Utility.WaitForSecondsCallBackCoroutine(0.7f, delegate
            {
                // The bonus heal arrives 0.7 s later. Example: a 200 heal with HealPercentIncrease
                // 0.5 adds 100.
                _unitEntity.RecoverHealth(_unitEntity, this, Utility.FloatToInt(healAmt * HealPercentIncrease));
            }));
        }
    }

    private void HandleBeforeAddingStatus(StatusData status)
    {
        if (status is FesterStatus || status is PoisonStatus || status is BleedStatus || status is RejuvenationStatus)
        {
            status.Duration = 0;
        }
    }
}
