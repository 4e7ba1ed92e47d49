/// <summary>
/// Reduces the damage the collector takes by PercentBonus for TurnDuration turns
/// </summary>
public class DefenseBonusDeposit : DepositEntity {
  public float PercentBonus = 0.3f;
  public int TurnDuration = 2;

  protected override void ApplyTo(WanJiaQiu unit) {
    ModifierTypeHelper.SetStatusOnTarget(unit, ModifierTypeEnum.DEF, unit, name, PercentBonus * (1f + Boost), TurnDuration);
  }
}
