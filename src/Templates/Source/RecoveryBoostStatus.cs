/// <summary>
/// Adds a flat or percentage REC modifier to the affected unit's status parameters for as long as
/// the status lasts. Initialise adds AddedREC and AddedRECMult to RecBonus and RecMult, except when
/// reinitialising from save, and CleanUp subtracts them again. Each ResetValue overload first
/// subtracts the current amounts, then switches the status to purely flat or purely multiplier form
/// and adds the new amount. This way the parameters hold only this status's current contribution.
/// </summary>
public class RecoveryBoostStatus: StatusData
{
    public int AddedREC;
    public float AddedRECMult;

    public override string Description 
    {
        get
        {
            // A nonzero flat value wins in the text: -10 gives "-10 REC", while flat 0 with a
            // multiplier of 0.15 gives "+15% REC".
            if (AddedREC != 0)
            {
                return (AddedREC > 0 ? "+" : string.Empty) + AddedREC + " REC";
            }

            return (AddedRECMult > 0 ? "+" : string.Empty) + AddedRECMult.ToString("0.#%") + " REC";
        }
    }
    public override string ShortForm { get { return "REC"; } }
    /// <summary>
    /// Negative if either part is below zero, which decides whether MirrorStatus treats it as an
    /// ailment.
    /// </summary>
    public override BuffTypeEnum BuffType { get { return AddedREC < 0 || AddedRECMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive; } }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        // As with the stun stack, the parameters restored from save are taken to already contain
        // these amounts, so they are not added twice.
        if (!reinitFromSave)
        {
            AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
            AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
        }
    }

    public void ResetValue(int amt)
    {
        AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
        AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;

        AddedREC = amt;
        AddedRECMult = 0;

        AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
        AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
    }

    public void ResetValue(float amt)
    {
        AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
        AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;

        AddedREC = 0;
        AddedRECMult = amt;

        AffectedUnit.StatusControl.Parameters.RecBonus += AddedREC;
        AffectedUnit.StatusControl.Parameters.RecMult += AddedRECMult;
    }

    public override void CleanUp()
    {
        AffectedUnit.StatusControl.Parameters.RecBonus -= AddedREC;
        AffectedUnit.StatusControl.Parameters.RecMult -= AddedRECMult;

        base.CleanUp();
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
