/// <summary>
/// Abstract subclass of PassiveSkillBase that adds no members.
/// </summary>
public abstract class AuraPassiveSkillBase : PassiveSkillBase
{
}
