/*
 * Triggers the support skill (FSSkill) of whichever player unit is currently active; the
 * description text is fixed and does not depend on level.
 */
using UnityEngine;

public class JoltSS : SpecialSkillBase
{
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Trigger active unit's support skill.";
    }

    public override void Activate()
    {
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.FSSkill.Activate();
    }
}
