/// <summary>
/// Raises the collector's ATK by PercentBonus for this turn
/// </summary>
public class AttackBonusDeposit : DepositEntity {
  public float PercentBonus = 0.5f;
  public int TurnDuration = 1;

  protected override void ApplyTo(WanJiaQiu unit) {
    ModifierTypeHelper.SetStatusOnTarget(unit, ModifierTypeEnum.ATK, unit, name, PercentBonus * (1f + Boost), TurnDuration);
  }
}
