/*
 * Switches the owner between two stat states each turn. If it took positive OriginalDmg during a
 * turn, the next turn change applies 'Naughty' (ATK bonus, REC reduction); otherwise it applies
 * 'Nice' (REC bonus, ATK reduction). Init applies Nice straight away, AfterTakingDamage records
 * the turn the damage came in, and the turn-change handler reads and clears that flag. Removal
 * from the game unsubscribes all three handlers.
 */
using UnityEngine;

public class NaughtyOrNicePS : PassiveSkillBase
{
    public float BasePercentBonus;
    public float PercentGainPerLvl;
    public float BasePercentReduction;

    private bool _tookDmgCurTurn;
    /// <summary>
    /// The last turn number on which damage was recorded. Starting at -1 lets damage on turn 0
    /// count.
    /// </summary>
    private int _turnNumber;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return "During a turn, if unit is damaged, it becomes 'Naughty' on the next turn. Otherwise, it becomes 'Nice'. When 'Naughty', unit gains " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%")+ " ATK, " + (-BasePercentReduction).ToString("#0.#%") + " REC. When 'Nice', it gains " + (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%") + " REC, " + (-BasePercentReduction).ToString("#0.#%") + " ATK.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _turnNumber = -1;

        // The unit starts as Nice before any damage is seen. Example: 0.2 base and 0.05 per level
        // at level 2 give +0.25 REC alongside -BasePercentReduction ATK.
        ModifierTypeHelper.SetStatusOnTarget(unitEntity, ModifierTypeEnum.REC, unitEntity, "Nice", BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), 1);
        ModifierTypeHelper.SetStatusOnTarget(unitEntity, ModifierTypeEnum.ATK, unitEntity, "Nice", -BasePercentReduction, 1);

        unitEntity.AfterTakingDamage += HandleAfterTakingDamage;
        unitEntity.OnRemoveFromGame += HandleOnRemoveFromGame;
        CoreGameManager.Instance.OnTurnChanged += HandleOnTurnChange;
    }

    private void HandleAfterTakingDamage(DamageObject dmgObj)
    {
        // Only the first hit with positive OriginalDmg in a turn sets the flag; later hits in that
        // turn change nothing.
        if (_turnNumber < CoreGameManager.Instance.TurnNumber && dmgObj.OriginalDmg > 0)
        {
            _turnNumber = CoreGameManager.Instance.TurnNumber;
            _tookDmgCurTurn = true;
        }
    }

    private void HandleOnTurnChange()
    {
        // No state change is made on turn 0.
        if (CoreGameManager.Instance.TurnNumber == 0 || _unitEntity == null)
        {
            return;
        }
        if (_unitEntity == null)
        {
            return;
        }

        if (_tookDmgCurTurn)
        {
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, "Naughty", BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), 1);
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.REC, _unitEntity, "Naughty", -BasePercentReduction, 1);
            UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "NAUGHTY", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.8f);
        }
        else
        {
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.REC, _unitEntity, "Nice", BasePercentBonus + PercentGainPerLvl * (_skillLvl - 1), 1);
            ModifierTypeHelper.SetStatusOnTarget(_unitEntity, ModifierTypeEnum.ATK, _unitEntity, "Nice", -BasePercentReduction, 1);
            UIToastController.Instance.CreateTextToast(_unitEntity.transform.position, "NICE", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.8f);
        }
        // Cleared after applying, so the next turn counts as undamaged until a hit is recorded.
        _tookDmgCurTurn = false;
    }

    private void HandleOnRemoveFromGame(UnitEntity unitEntity)
    {
        // Uses the unit passed by the event to unsubscribe its damage and removal handlers.
        unitEntity.AfterTakingDamage -= HandleAfterTakingDamage;
        unitEntity.OnRemoveFromGame -= HandleOnRemoveFromGame;
        CoreGameManager.Instance.OnTurnChanged -= HandleOnTurnChange;
    }
}
