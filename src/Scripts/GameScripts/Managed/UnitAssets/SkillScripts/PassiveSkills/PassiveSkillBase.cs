/// <summary>
/// Abstract subclass of SkillBase that adds no members of its own.
/// </summary>
public abstract class PassiveSkillBase : SkillBase
{
}
