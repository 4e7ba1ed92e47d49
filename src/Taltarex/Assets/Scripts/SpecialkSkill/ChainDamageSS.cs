/*
 * While active, each strike hit after the first adds a fixed ATK bonus that is computed once at
 * activation. Deactivate removes the total added and unsubscribes from AfterStrikeHit.
 */
using UnityEngine;

public class ChainDamageSS : SpecialSkillBase
{
    public float PercentGainPerLvl = 10f;
    public float BaseAtkPercentBonus;

    private int _count;
    private int _addedAttack;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "Attack increases by " + (BaseAtkPercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " after each enemy ricochet.";
    }

    public override void Activate()
    {
        base.Activate();

        // Bonus per ricochet, e.g. UGongJi 200 and 0.15 give 30.
        _addedAttack = Utility.FloatToInt(_unitEntity.UGongJi * (BaseAtkPercentBonus + PercentGainPerLvl * (_skillLvl - 1)));
        _count = 0;

        _unitEntity.AfterStrikeHit += HandleCollisionWithEnemyUnit;
    }

    public override void Deactivate()
    {
        // The first hit adds nothing, so the total to remove is _addedAttack * (count - 1), e.g. 4
        // hits remove 90; Max keeps zero hits from going negative.
        _unitEntity.StatusControl.Parameters.AtkBonus -= _addedAttack * Mathf.Max(_count - 1, 0);

        _unitEntity.AfterStrikeHit -= HandleCollisionWithEnemyUnit;

        base.Deactivate();
    }

    private void HandleCollisionWithEnemyUnit(DamageObject dmgObj)
    {
        if (_count > 0)
        {
            _unitEntity.StatusControl.Parameters.AtkBonus += _addedAttack;
        }

        _count++;
    }
}
