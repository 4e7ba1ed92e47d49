using UnityEngine;

/// <summary>
/// Heals the collector's team by PercentHeal % of the team's total REC
/// </summary>
public class HealDeposit : DepositEntity {
  public float PercentHeal = 100f;

  protected override void ApplyTo(WanJiaQiu unit) {
    int teamRec = 0;
    UnitEntity[] team = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unit.TeamIndex);
    for (int i = 0; i < team.Length; i++) {
      if (team[i] != null) {
        teamRec += team[i].TotHuiFu;
      }
    }
    unit.RecoverHealth(unit, null, Mathf.FloorToInt(teamRec * PercentHeal / 100f * (1f + Boost)));
  }
}
