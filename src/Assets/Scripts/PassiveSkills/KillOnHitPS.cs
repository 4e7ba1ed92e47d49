/*
 * Gives a WanJiaQiu owner a seeded, level-scaled chance on each strike hit to deal lethal damage
 * to a non-boss CreepUnit. Any other owner logs an error and gets no handler.
 */
using UnityEngine;

public class KillOnHitPS : PassiveSkillBase
{
    public float PercentageChance;
    public float ChanceGain;

    private UnityRandom _random;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Empty + (PercentageChance + ChanceGain * (skillLvl - 1)).ToString("#0.#%") + " chance to kill non-boss enemies upon striking.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _random = new UnityRandom(unitEntity.UnitIdx + CoreGameManager.Setup.RandomSeed);

        WanJiaQiu wajaqiu = unitEntity as WanJiaQiu;
        if (wajaqiu == null)
        {
            Debug.LogError("KillOnHitPS is User unit only skill");
            return;
        }

        wajaqiu.AfterStrikeHit += (DamageObject dmgObj) =>
        {
            if (dmgObj.Target == null)
            {
                return;
            }

            // Targets that are not a CreepUnit, and boss creeps, are never affected.
            CreepUnit target = dmgObj.Target as CreepUnit;
            if (target != null && !target.IsBoss)
            {
                if (_random.Range(0,1f) < (PercentageChance + ChanceGain * (skillLvl - 1)))
                {
                    // Sets the damage to the target's current HP before dealing the object again,
                    // so the added hit matches the HP left after the strike.
                    dmgObj.OriginalDmg = target.CurHp;

                    unitEntity.DealDamageToTargetInDmgObj(dmgObj);
                    UIToastController.Instance.CreateTextToast(dmgObj.WorldPos, "FATAL", SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                }
            }
        };
    }
}
