/*
 * Whenever the game manager reports a creep killed, heals this unit by a level-scaled share of
 * that creep's TotMing, read at the moment the event fires.
 */
using UnityEngine;

public class SoulStealPS : PassiveSkillBase
{
	public float PercentToRecover = 5f;
	public float PercentGainPerLvl = 0.5f;

	public override string GetDescription(int skillLvl, bool creepVersion = false)
	{
		return string.Format("Each enemy will grant you HP equivalent to {0} of their maximum health when they are knocked out.", (PercentToRecover + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
	}

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnCreepKilled += obj =>
        {
            // Example: TotMing 1000 with a 0.05 base and 0.005 gain at level 3 gives
            // FloatToInt(1000 × 0.06) = 60.
            int hpToRecover = Utility.FloatToInt(obj.TotMing * (PercentToRecover + PercentGainPerLvl*(_skillLvl - 1)));
            unitEntity.RecoverHealth(unitEntity, this, hpToRecover);
        };
    }
}
