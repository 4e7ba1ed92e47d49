/*
 * Only supplies the description text; this class adds no battle behaviour.
 */
using UnityEngine;

public class ScholasticPS : PassiveSkillBase
{
    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Increases the level of a random skill when used as fusion material.";
    }
}
