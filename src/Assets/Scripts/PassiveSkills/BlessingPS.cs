/*
 * Supplies only the description text, naming the attribute in upper case and the level cap; this
 * class adds no runtime behaviour of its own.
 */
using UnityEngine;

public class BlessingPS : PassiveSkillBase
{
    public int BlessMaxLevel;
    public AttributeEnum AttributeType;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("Unit that get fused with Spark gains a level of Spark's Blessing that increases its {0}, till a maximum of {1} levels.", AttributeType.ToString().ToUpper(), BlessMaxLevel);
    }
}
