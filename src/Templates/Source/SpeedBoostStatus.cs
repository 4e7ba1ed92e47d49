/// <summary>
/// Adds a flat or percentage SPD modifier to the affected unit's status parameters while the status
/// lasts. Initialise adds AddedSPD and AddedSPDMult to SpdBonus and SpdMult, except when
/// reinitialising from save, and CleanUp takes them off. Both ResetValue overloads remove the old
/// amounts first, keep only the new flat or multiplier value, and apply it. Because of this, the
/// parameters never carry a stale share from this status.
/// </summary>
public class SpeedBoostStatus: StatusData
{
    public int AddedSPD;
    public float AddedSPDMult;

    public override string Description 
    {
        get
        {
            if (AddedSPD != 0)
            {
                // A nonzero flat value takes precedence: 5 gives "+5 SPD", while flat 0 with a
                // multiplier of -0.2 gives "-20% SPD".
                return (AddedSPD > 0 ? "+" : string.Empty) + AddedSPD + " SPD";
            }

            return (AddedSPDMult > 0 ? "+" : string.Empty) + AddedSPDMult.ToString("0.#%") + " SPD";
        }
    }
    public override string ShortForm { get { return "SPD"; } }
    /// <summary>
    /// Either part below zero marks this as negative, making it a candidate for MirrorStatus
    /// reflection.
    /// </summary>
    public override BuffTypeEnum BuffType { get { return AddedSPD < 0 || AddedSPDMult < 0 ? BuffTypeEnum.Negative : BuffTypeEnum.Positive; } }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        // The existing stun comment notes that saved parameters include status contributions, so
        // reapplying them on reload would count them twice.
        if (!reinitFromSave)
        {
            AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
            AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
        }
    }

    public void ResetValue(int amt)
    {
        AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
        AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;

        AddedSPD = amt;
        AddedSPDMult = 0;

        AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
        AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
    }

    public void ResetValue(float amt)
    {
        AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
        AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;

        AddedSPD = 0;
        AddedSPDMult = amt;

        AffectedUnit.StatusControl.Parameters.SpdBonus += AddedSPD;
        AffectedUnit.StatusControl.Parameters.SpdMult += AddedSPDMult;
    }

    public override void CleanUp()
    {
        AffectedUnit.StatusControl.Parameters.SpdBonus -= AddedSPD;
        AffectedUnit.StatusControl.Parameters.SpdMult -= AddedSPDMult;

        base.CleanUp();
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
