/// <summary>
/// Gives each hit on a creep a level-scaled chance to add one coin, with a matching drop effect on
/// that creep. _amtSoFar is static, so all instances share one coin count; each Init resets it to
/// zero. No coin is added once the count reaches MaxAmt (201). _toastOnTurn remembers the last turn
/// that showed a toast, so the toast appears at most once per turn. Hits on targets that are not
/// creeps never give coins.
/// </summary>
public class SwiftHandsPS : PassiveSkillBase {
	private static int _amtSoFar = 0;
	private UnityRandom _random;
	public float PercentageChance = 0.3f;
	public float ChanceGain = 0.06f;
	private int MaxAmt = 201;
	private int _toastOnTurn = -1;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return (PercentageChance + (ChanceGain * (skillLvl - 1))).ToString("#0.#%") + " chance to cause enemy to drop a coin when attacking.";
	}

	public override void Init(UnitEntity unitEntity, int skillLvl)
	{
		base.Init(unitEntity, skillLvl);
		_random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
		_amtSoFar = 0;
		unitEntity.AfterDamageTarget += delegate(DamageObject obj)
		{
			CreepUnit creepUnit = obj.Target as CreepUnit;
			if (_amtSoFar < MaxAmt && creepUnit != null && _random.Range(0f, 1f) < PercentageChance + ChanceGain * (skillLvl - 1)) {
				SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(1);
				_amtSoFar++;
				creepUnit.DropCurrencyEffect(1, CurrencyDropEffect.CurrencyType.Coin);
				if (_toastOnTurn != SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber) {
					_toastOnTurn = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
					SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(_unitEntity.transform.position, "SWIFT HANDS", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem]);
                }
            }
		};
	}
}
