/*
 * Heals the affected unit at each turn end by a percentage of a chosen stat, then counts down the
 * duration. The stat is taken from the originator when useOriginatorStats is set, otherwise from
 * the affected unit. ModifierTypeHelper.CalculateDamageBasedOnModifier turns StatModifier and
 * RejuvenationPercent into the heal amount.
 */
using UnityEngine;

public class RejuvenationStatus : StatusData
{
    /// <summary>
    /// A fraction shown with "#0.#%", so 0.1 reads as 10%.
    /// </summary>
    public float RejuvenationPercent;
    public ModifierTypeEnum StatModifier;
    public bool useOriginatorStats = false;

    public override string Description 
    {
        get
        {
            // The "your" wording is used when the unit's own stats apply, including when it
            // applied the status to itself.
            if (!useOriginatorStats || AffectedUnit == Originator)
            {
                return RejuvenationPercent.ToString("#0.#%") + " of your " + ModifierTypeHelper.ToString(StatModifier) + " will be restored as HP each turn";
            }
            return RejuvenationPercent.ToString("#0.#%") + " of "+Originator.AssignedUnitData.Name + "'s " +  ModifierTypeHelper.ToString(StatModifier) + " will be restored as HP each turn";
        }
    }
    public override string ShortForm { get { return "REJ"; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);
    }

    public override void CleanUp()
    {
        base.CleanUp();
    }

    public override void UpdateTurnEnd()
    {
        // Missing or dead units are skipped, and the duration does not tick on that turn.
        if (AffectedUnit == null || AffectedUnit.CurHp <= 0)
        {
            return;
        }

        // The affected unit is passed as its own healer.
        AffectedUnit.RecoverHealth(AffectedUnit, null, ModifierTypeHelper.CalculateDamageBasedOnModifier(StatModifier, RejuvenationPercent, useOriginatorStats ? Originator : AffectedUnit));

        base.UpdateDuration();
    }
}
