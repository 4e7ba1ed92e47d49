/// <summary>
/// After this unit damages a target, heals it by a level-scaled fraction of that hit's original
/// plus additional damage, as long as it still has HP. A WanJiaQiu owner filters hits by
/// PlayerDamageType and any other unit filters by CreepDamageType. DamageType.All accepts every
/// hit; otherwise the hit's type must match. GetDescription chooses which filter to describe
/// through creepVersion.
/// </summary>
public class BloodthirstyPS : PassiveSkillBase
{
    public DamageType PlayerDamageType;
    public DamageType CreepDamageType;
    public float PercentToRecover;
    public float PercentGain;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        if (creepVersion)
        {
            return string.Format("Regenerates HP equal to {0} of {1} damage inflicted by this unit.",
                (PercentToRecover + PercentGain*(skillLvl - 1)).ToString("#0.#%"),
                CreepDamageType == DamageType.FS ? "all support skill" : "all");
        }

        return string.Format(
            "Regenerates HP equal to {0} of {1} damage inflicted by this unit.",
            (PercentToRecover + PercentGain*(skillLvl - 1)).ToString("#0.#%"),
            PlayerDamageType == DamageType.FS ? "all support skill" : "all");
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        unitEntity.AfterDamageTarget += (obj) =>
        {
            if (unitEntity.CurHp <= 0) return; // no healing once the unit has no HP left

            WanJiaQiu wanJiaQiu = unitEntity as WanJiaQiu;
            if (wanJiaQiu)
            {
                if(PlayerDamageType == DamageType.All || PlayerDamageType == obj.DamageType)
                {
                    // Example: a hit of 200 original plus 50 additional damage with 0.1 at level 1
                    // gives FloatToInt(25) HP.
                    int recovery = Utility.FloatToInt((obj.OriginalDmg + obj.AdditionalDmg) * (PercentToRecover + PercentGain * (skillLvl - 1)));
                    unitEntity.RecoverHealth(unitEntity, this, recovery);
                }
            }
            else if(CreepDamageType == DamageType.All || CreepDamageType == obj.DamageType)
            {
                int recovery = Utility.FloatToInt((obj.OriginalDmg + obj.AdditionalDmg) * (PercentToRecover + PercentGain * (skillLvl - 1)));
                unitEntity.RecoverHealth(unitEntity, this, recovery);
            }
        };
    }
}
