/*
 * Speeds up whichever player unit is currently active, which is not necessarily the unit owning
 * this skill.
 */
using UnityEngine;

public class SpeedAssistFS : FriendshipSkillBase
{
    public float PercentageBoost;
    public float PercentGainPerLvl;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Increases the velocity of the active unit by " + (PercentageBoost + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + ".";
    }

    public override void Activate()
    {
        var wjq = CoreGameManager.Instance.CurActivePlayerUnit;
        if (ActivateSkillSfx != null)
        {
            tk2dUIAudioManager.Instance.Play(ActivateSkillSfx);
        }

        // The level-adjusted boost is scaled by the owner's FSMultiplier: 0.2 plus 0.05 per level
        // at level 3, times 1.5, gives 0.45.
        wjq.SetVelocityMultBasedOnCur((PercentageBoost + PercentGainPerLvl * (_skillLvl - 1)) * _unitEntity.StatusControl.Parameters.FSMultiplier, false);
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
    }
}
