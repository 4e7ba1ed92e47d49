/*
 * Immediately heals the current active player unit by a level-scaled fraction of this unit's REC,
 * scaled by its FS multiplier, with no travelling effect and no IsActive override.
 */
using UnityEngine;

public class HealingTouchFS : FriendshipSkillBase
{
	public float PercentageHeal;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Recover HP equal to " + (PercentageHeal + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's REC.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }

    public override void Activate()
    {
        base.Activate();
        if(ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }

        WanJiaQiu curActivePlayerUnit = CoreGameManager.Instance.CurActivePlayerUnit;

        // Unlike HealFS, Fester stacks do not zero this amount, and the heal lands on the same
        // step.
        int recoveryAmt = Utility.FloatToInt(_unitEntity.TotHuiFu * (PercentageHeal + PercentGainPerLvl * (_skillLvl - 1)) * _unitEntity.StatusControl.Parameters.FSMultiplier);
        // Requires a current active player unit, which is used here without a null check.
        curActivePlayerUnit.RecoverHealth(_unitEntity, this, recoveryAmt);
    }
}
