/// <summary>
/// Sums the damage dealt by the team during its own turn and rewards a large enough total with a
/// 2-turn attack boost on this unit. At Init it subscribes to every non-null team member's
/// after-damage and removal events; HandleOnDeath unsubscribes each removed unit. All teammates
/// feed the same counter, which resets whenever the turn number advances. For example, UMing 1000
/// at 0.75 gives a threshold of 750, so hits of 400 and 400 reach 800 and trigger. An existing
/// boost is only renewed to 2 turns once it has 1 or fewer turns remaining.
/// </summary>
public class VictorPS : PassiveSkillBase {
	private int _accumulatedDamageThisTurn;
	private int _turnNumber;

	public float PercentBoost = 0.15f;
	public float GainPerLvl = 0.015f;
	public float PercentHpToTrigger = 0.75f;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "Unit gains " + ((PercentBoost + GainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + " ATK boost till the end of the next turn if total damage dealt by the team in that turn is at least " + PercentHpToTrigger.ToString("#0.#%") + " of its max HP.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		_turnNumber = -1;
		UnitEntity[] teamUnits = SolvaraMonoSingleton<CoreGameManager>.Instance.GetUnitsFromTeam(unitEntity.TeamIndex);
		for (int i = 0; i < teamUnits.Length; i++) {
			if (teamUnits[i] != null && teamUnits[i].TeamIndex == unitEntity.TeamIndex) {
				teamUnits[i].AfterDamageTarget += HandleAfterDamageCalculation;
				teamUnits[i].OnRemoveFromGame += HandleOnDeath;
			}
		}
	}

	private void HandleAfterDamageCalculation(DamageObject dmgObj) {
		if (_unitEntity == null) {
			return;
		}
		if (SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber > _turnNumber) {
			_turnNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
			_accumulatedDamageThisTurn = 0;
		}
		if (dmgObj.Originator.TeamIndex == _unitEntity.TeamIndex && SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx == _unitEntity.TeamIndex) {
			_accumulatedDamageThisTurn += dmgObj.OriginalDmg + dmgObj.AdditionalDmg;
			if (_accumulatedDamageThisTurn > Utility.FloatToInt((float)_unitEntity.UMing * PercentHpToTrigger)) {
				AttackBoostStatus status = _unitEntity.StatusControl.Find<AttackBoostStatus>(name, _unitEntity);
				if (status == null) {
					status = new AttackBoostStatus();
					status.Name = name;
					status.AddedATKMult = PercentBoost + GainPerLvl * (_skillLvl - 1);
					status.Duration = 2;
					_unitEntity.StatusControl.Add(status, _unitEntity);
					SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "VICTOR", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
                }
                else if (status.Remaining <= 1) {
					status.Remaining = 2;
					status.Duration = 2;
					status.Name = name;
				}
			}
		}
	}

	private void HandleOnDeath(UnitEntity unit) {
		unit.AfterDamageTarget -= HandleAfterDamageCalculation;
		unit.OnRemoveFromGame -= HandleOnDeath;
	}
}
