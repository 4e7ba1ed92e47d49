/*
 * Records the target of each strike by a WanJiaQiu owner. When that owner's turn ends, deals extra
 * PS damage at a level-scaled percentage to that last target, then forgets it.
 */
using UnityEngine;

public class LastTouchPS : PassiveSkillBase
{
    public float PercentDamage;
    public float PercentDmgGainPerLvl;

    private UnitEntity _lastUnitHit;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "The last enemy you strike during the turn will take an additional damage equal to " + (PercentDamage + PercentDmgGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " of this unit's ATK.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _lastUnitHit = null;

        WanJiaQiu wajaqiu = unitEntity as WanJiaQiu;
        if (wajaqiu == null)
        {
            Debug.LogError("LastTouchPS is User unit only skill");
            return;
        }

        wajaqiu.AfterStrikeHit += (DamageObject dmgObj) =>
        {
            // Each hit overwrites the previous target, so only the most recent one is kept.
            _lastUnitHit = dmgObj.Target;
        };

        unitEntity.AfterTurnEnds += (UnitEntity a) =>
        {
            // Ignores turn ends while another unit is the active player unit.
            if (CoreGameManager.Instance.CurActivePlayerUnit != unitEntity)
            {
                return;
            }

            if (_lastUnitHit!= null)
            {
                UIToastController.Instance.CreateTextToast(_lastUnitHit.transform.position, "TOUCH", SolvaraColor.GetElementColor1(unitEntity.AssignedUnitData.Elem), SolvaraColor.GetElementColor2(unitEntity.AssignedUnitData.Elem), 0.8f);
                DamageObject dmgObject = unitEntity.CreateDamageObj(_lastUnitHit, _lastUnitHit.transform.position, PercentDamage + PercentDmgGainPerLvl * (skillLvl - 1), DamageType.PS);
                unitEntity.DealDamageToTargetInDmgObj(dmgObject);

                // Clearing the target stops the same unit being hit again at a later turn end
                // without a new strike.
                _lastUnitHit = null;
            }
        };
    }
}
