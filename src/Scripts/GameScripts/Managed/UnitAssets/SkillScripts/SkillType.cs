/// <summary>
/// Skill kinds; the name is also the Resources folder a skill loads from (DynamicAssetsManager.LoadSkill).
/// </summary>
public enum SkillType
{
  ss,
  fs,
  ps
}
