/// <summary>
/// At Init, attaches a damage bonus to every non-null member of this unit's team, including itself,
/// but only for team 1 or team 2. Before each of their hits, the team's current HP is divided by
/// its max HP as floats. When that ratio is below the level-scaled threshold, OriginalDmg times
/// PercentAtkIncrease is added to AdditionalDmg and a toast is shown. For example, 300 of 1000 HP
/// gives 0.3, which is below a threshold of 0.4. A 100-damage hit with a 0.2 increase then gets
/// +20. Units that join the team after Init get no handler.
/// </summary>
public class ThroesOfPainPS : PassiveSkillBase {
	public float PercentageToActivate;
	public float PercentGain;
	public float PercentAtkIncrease;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "When the team's health is under " + ((PercentageToActivate + PercentGain * (skillLvl - 1)).ToString("#0.#%")) + ", the damage of all teammates is increased by " + PercentAtkIncrease.ToString("#0.#%") + ".";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < teamUnits.Length; i++) {
			if (teamUnits[i] == null) {
				continue;
			}
			if (unitEntity.TeamIndex == 1) {
				teamUnits[i].BeforeDamageTarget += delegate(DamageObject obj) {
					if ((float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1CurHP / (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team1MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1)) {
						obj.AdditionalDmg += Utility.FloatToInt((float)obj.OriginalDmg * PercentAtkIncrease);
						SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)obj.Originator.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)obj.Originator.AssignedUnitData.Elem]);
                    }
                };
			}
			else {
				if (unitEntity.TeamIndex != 2) {
					continue;
				}
				teamUnits[i].BeforeDamageTarget += delegate(DamageObject obj) {
					if ((float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2CurHP / (float)SolvaraMonoSingleton<CoreGameManager>.Instance.Team2MaxHP < PercentageToActivate + PercentGain * (skillLvl - 1)) {
						obj.AdditionalDmg += Utility.FloatToInt((float)obj.OriginalDmg * PercentAtkIncrease);
						SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "PANIC ATTACK", SolvaraColor.ElementColor1[(int)obj.Originator.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)obj.Originator.AssignedUnitData.Elem]);
                    }
                };
			}
		}
	}
}
