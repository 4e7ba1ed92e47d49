using UnityEngine;

public class PickpocketPS : PassiveSkillBase
{
    /// <summary>
    /// %Chance to trigger per strike made. Chance is then increased in proportion to the stat SPD of the unit.
    /// Eg PerecentageChance = 2(%) + SPD/20000
    /// </summary>
    public float PercentageChance = 2;
    /// <summary>
    /// Gain in %Chance per skill level.
    /// </summary>
    public float ChanceGain = 0.2f;
    /// <summary>
    /// Max Coins you can gain from this skill per way
    /// </summary>
    public int MaxAmt = 200;

    private static int _amtSoFar = 0;
    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to cause enemy to drop coins. Chance is increased in proportion to this unit's SPD.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _random = new UnityRandom (unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);
        _amtSoFar = 0;
        unitEntity.AfterStrikeHit += (DamageObject obj) =>
        {
			CreepUnit cu = obj.Target as CreepUnit;
            if (_amtSoFar < MaxAmt && cu != null && 
                _random.Range(0f, 1f) < (PercentageChance + ChanceGain * (skillLvl - 1) + unitEntity.TotSuDu/20000.0f))
            {
                var coins = Mathf.Max(Mathf.Min(_random.Range(0, cu.AssignedCreepUnitData.KillBonusCoin + 1), MaxAmt - _amtSoFar), 0);
                SolvaraMonoSingleton<CoreGameManager>.Instance.AddCoins(coins);
                _amtSoFar += coins;
                cu.DropCurrencyEffect(coins, CurrencyDropEffect.CurrencyType.Coin);
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "PICKPOCKET", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
            }
        };
    }
 }
