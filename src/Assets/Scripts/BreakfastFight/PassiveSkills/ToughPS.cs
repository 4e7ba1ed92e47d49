/// <summary>
/// Cuts support-skill hits that exceed a fixed share of this unit's UMing. The threshold is
/// computed once at Init as PercentOfHpTrigger times UMing. For FS damage whose OriginalDmg plus
/// AdditionalDmg exceeds it, the level-scaled rate times that total is subtracted from
/// AdditionalDmg. For example, UMing 1000 and trigger 0.5 give a threshold of 500. A 600 hit at
/// rate 0.3 loses 180, leaving 420. _lastTurnActivated limits the toast to once per turn.
/// </summary>
public class ToughPS : PassiveSkillBase {
	private int _threshold;
	private int _lastTurnActivated;
	public float PercentOfHpTrigger = 0.5f;
	public float PercentDmgDecrease = 2f;
	public float PercentGainPerLvl = 0.2f;

	public override string GetDescription(int skillLvl, bool creepVersion = false) {
		return "Support skill attacks that deal more than " + PercentOfHpTrigger.ToString("#0.#%") + " of this unit's max HP in a hit has its damage reduced by " + ((PercentDmgDecrease + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")) + ".";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl) {
		base.Init(unitEntity, skillLvl);
		_threshold = Utility.FloatToInt(PercentOfHpTrigger * (float)unitEntity.UMing);
		_lastTurnActivated = -1;
		unitEntity.BeforeTakingDamage += HandleBeforeTakingDamage;
	}

	private void HandleBeforeTakingDamage(DamageObject dmgObj) {
		if (dmgObj.DamageType != DamageType.FS) {
			return;
		}
		if (dmgObj.OriginalDmg + dmgObj.AdditionalDmg > _threshold) {
			dmgObj.AdditionalDmg -= Utility.FloatToInt(((float)(PercentDmgDecrease + PercentGainPerLvl * (_skillLvl - 1))) * ((float)(dmgObj.OriginalDmg + dmgObj.AdditionalDmg)));
			if (_lastTurnActivated < SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) {
				_lastTurnActivated = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
				SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "TOUGH", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem]);
            }
        }
	}
}
