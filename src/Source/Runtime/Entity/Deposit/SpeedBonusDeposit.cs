/// <summary>
/// Speeds up the collector's current move by PercentBonus of its maximum speed
/// </summary>
public class SpeedBonusDeposit : DepositEntity {
  public float PercentBonus = 0.5f;

  protected override void ApplyTo(WanJiaQiu unit) {
    unit.AddVelocityMultBasedOnMax(PercentBonus * (1f + Boost));
  }
}
