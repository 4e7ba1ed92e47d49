/*
 * Gives the unit a lasting damage-reduction status when it is set up, and shows an "ARMOURED"
 * toast the first time it is about to take damage in each turn. The BeforeTakingDamage handler
 * sets a per-turn flag, and the game manager's OnTurnChanged event clears it. When the unit is
 * removed from the game, the turn handler and the removal handler are detached.
 */
using UnityEngine;

public class ArmouredPS : PassiveSkillBase
{
    public float BasePercentBonus;
    public float PercentGainPerLvl = 10;

    /// <summary>
    /// Set by the first incoming hit of a turn and cleared on every turn change, so the toast
    /// appears at most once per turn.
    /// </summary>
    private bool _activatedOnTurn;

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        return string.Format("This unit receives {0} less damage.",
            (BasePercentBonus + PercentGainPerLvl * (skillLvl - 1)).ToString("#0.#%"));
    }

    public override void Init(UnitEntity unitEntity, int skillLvl)
    {
        base.Init(unitEntity, skillLvl);
        _activatedOnTurn = false;

        DefenseBoostStatus armourStatus = new DefenseBoostStatus {Name = name};
        // Reduction grows linearly with level: with BasePercentBonus 0.2 and PercentGainPerLvl
        // 0.1, level 3 gives 0.2 + 0.1 * 2 = 0.4.
        armourStatus.AddedDmgReductionMult = BasePercentBonus + PercentGainPerLvl * (skillLvl - 1);
        armourStatus.Duration = -1;
        unitEntity.StatusControl.Add(armourStatus, _unitEntity);

        unitEntity.BeforeTakingDamage += (obj) =>
        {
            // Later hits in the same turn find the flag already set and show nothing until
            // HandleOnTurnChanged clears it.
            if (!_activatedOnTurn)
            {
                SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(
                    unitEntity.transform.position,
                    "ARMOURED", SolvaraColor.ElementColor1[(int) unitEntity.AssignedUnitData.Elem],
                    SolvaraColor.ElementColor2[(int) unitEntity.AssignedUnitData.Elem], 0.8f);

                _activatedOnTurn = true;
            }
        };

        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged      += HandleOnTurnChanged;
        unitEntity.OnRemoveFromGame                                   += HandleOnDeath;
    }

    private void HandleOnTurnChanged()
    {
        _activatedOnTurn = false;
    }

    private void HandleOnDeath(UnitEntity unit)
    {
        SolvaraMonoSingleton<CoreGameManager>.Instance.OnTurnChanged -= HandleOnTurnChanged;
        _unitEntity.OnRemoveFromGame -= HandleOnDeath;
    }
}
