/*
 * When a hit from this unit leaves a CreepUnit at zero HP or below, rolls a level-scaled chance to
 * award extra coins. The extra coins are a share of that creep's KillBonusCoin. On success it also
 * plays the creep's coin-drop effect and shows a FORTUNE toast.
 */
using UnityEngine;

/* Fortune Aplenty: 2% to increase coins by 100% on kill. */
public class FortuneAplentyPS : PassiveSkillBase
{
  public float PercentageChance = 2;
  public float ChanceGain = 0.2f;
  public float PercentCoinIncrease;

  private UnityRandom _random;

  public override string GetDescription(int skillLvl, bool creepVersion = false)
  {
    return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to cause enemies to drop " +
           PercentCoinIncrease.ToString("#0.#%") + " more coins on kill.";
  }

  public override void Init(UnitEntity unitEntity, int skillLvl)
  {
    base.Init(unitEntity, skillLvl);
    _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

    unitEntity.AfterDamageTarget += (obj) =>
    {
      var target = obj.Target as CreepUnit;
      if (target != null)
      {
        // Because && short-circuits, the roll is drawn only on hits that leave the creep at zero
        // HP or less.
        if ((target.CurHp <= 0) &&
            (_random.Range(0f, 1f) < (PercentageChance + ChanceGain * (skillLvl - 1))))
        {
          // The amount is rounded down; for example, 1.0 of a 15-coin bonus adds 15, and 0.5 of 15
          // adds 7.
          var coinAmnt = Mathf.FloorToInt(PercentCoinIncrease * target.AssignedCreepUnitData.KillBonusCoin);
          SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(coinAmnt);
          target.DropCurrencyEffect(coinAmnt, CurrencyDropEffect.CurrencyType.Coin);
          SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "FORTUNE",
            SolvaraColor.ElementColor1[(int)(unitEntity.AssignedUnitData.Elem)],
            SolvaraColor.ElementColor2[(int)(unitEntity.AssignedUnitData.Elem)], 0.7f);
        }
      }
    };
  }
}
