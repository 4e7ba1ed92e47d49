/// <summary>
/// What a special skill does, for the AI; a bit mask (see CoreGameAIController.ContainsType).
/// </summary>
[System.Flags]
public enum SSSkillType
{
  Attack = 1,
  Heal = 2,
  AttackBuff = 4,
  DefBuff = 8,
  RecBuff = 16,
  SpdBuff = 32,
  AttackDebuff = 64,
  SpdDebuff = 128,
  DefDebuff = 256
}
