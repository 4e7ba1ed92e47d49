/*
 * Only supplies the description text, filled in with MaxLevel; this class adds no battle behaviour
 * of its own.
 */
using UnityEngine;

public class SkillUpPS : PassiveSkillBase
{
    public int MaxLevel;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format(
            "Unit that get fused with Spark will have one of it's skill leveled up, till a maximum of {0} levels.",
            MaxLevel);
    }
}
