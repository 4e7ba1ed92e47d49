/*
 * Lets a player unit bounce off the field boundary up to ReboundTimes per turn, as long as it has
 * not yet struck an enemy. Each such bounce restores its launch power and raises its ATK. Init
 * records the launch power on each attack move and sets a flag on the first enemy strike. It then
 * handles wall hits and resets both counters when the turn ends.
 */
using UnityEngine;

public class RenewedMomentumPS : PassiveSkillBase
{
	public float BasePercentBonus = 10f;
	public float PercentGainPerLvl = 1f;

    public int ReboundTimes = 2;


    float _initialPower;
    int _collidedWithWall;
    bool _collidedWithEnemyUnit;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("If the boundary is struck before hitting an enemy, this unit's initial velocity is restored and its ATK is boosted by {0} for 1 turn. (Can only occur {1} times per turn.) ", (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"), ReboundTimes);
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);

        _collidedWithWall = 0;
        _collidedWithEnemyUnit = false;

        WanJiaQiu userUnit = unitEntity as WanJiaQiu;
        // Only WanJiaQiu units have the attack-move and wall events, so other units get no effect.
        if (userUnit == null) return;

        userUnit.OnUnitAttackMove += initPower => _initialPower = initPower;

        unitEntity.BeforeStrikeHit += obj => _collidedWithEnemyUnit = true;

        userUnit.CollidedWithWall += a =>
        {
            if (_collidedWithWall < ReboundTimes && !_collidedWithEnemyUnit)
            {
                _collidedWithWall++;
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(unitEntity.transform.position, "RENEWED MOMENTUM",
                    SolvaraColor.ElementColor1[(int)unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)unitEntity.AssignedUnitData.Elem], 0.7f);
                // The bonus grows with the rebound count: the first wall hit applies one step and
                // the second applies two steps, each lasting 1 turn.
                ModifierTypeHelper.SetStatusOnTarget(unitEntity, ModifierTypeEnum.ATK, unitEntity, name, (BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1)) * _collidedWithWall, 1);
                // Restores the speed from the power that was stored at launch.
                userUnit.SetVelocityMultBasedOnMax(_initialPower);
            }
        };

        unitEntity.AfterTurnEnds += a =>
        {
            _collidedWithWall = 0;
            _collidedWithEnemyUnit = false;
        };
    }
}
