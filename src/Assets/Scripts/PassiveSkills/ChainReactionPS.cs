/// <summary>
/// Once the shared hit counter passes HitCountNeededForActivation while this unit is the active
/// player unit, each of its hits gains a level-scaled share of its original damage as additional
/// damage. A "CHAIN REACTION" toast appears once per turn, and the owner's AfterTurnEnds resets
/// that flag.
/// </summary>
public class ChainReactionPS : PassiveSkillBase
{
    public float BasePercentBonus = 30;
    public float PercentGainPerLvl = 1;
    public int HitCountNeededForActivation = 10;

    private bool _toastShown;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format(
            "When the combo counter reaches {0} during its turn, all damage from this unit is boosted by {1} for the rest of the turn.", HitCountNeededForActivation, 
            (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _toastShown = false;

        unitEntity.BeforeDamageTarget += (obj) =>
        {
            // The comparison is strict: with the default of 10, the bonus starts when HitCount
            // reaches 11.
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx != unitEntity.UnitIdx || SolvaraMonoSingleton<UIToastController>.Instance.HitCount <= HitCountNeededForActivation) return;

            if (!_toastShown)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(obj.WorldPos, "CHAIN REACTION",
                    SolvaraColor.ElementColor1[(int) unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int) unitEntity.AssignedUnitData.Elem], 0.7f);
                _toastShown = true;
            }
            // Example: an OriginalDmg of 100 with a factor of 0.3 adds FloatToInt(30) = 30 to
            // AdditionalDmg.
            obj.AdditionalDmg += Utility.FloatToInt(obj.OriginalDmg * (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)));
        };

        unitEntity.AfterTurnEnds += (a) =>
        {
            _toastShown = false;
        };
    }
}
