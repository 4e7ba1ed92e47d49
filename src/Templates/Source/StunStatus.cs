/// <summary>
/// Counts the affected unit as stunned through the shared StunStack parameter: Initialise
/// increments it and CleanUp decrements it, so overlapping stuns each count once. Duration ticks at
/// turn end.
/// </summary>
public class StunStatus : StatusData
{
    /// <summary>
    /// The singular "turn." is used when Duration is 1 or less.
    /// </summary>
    public override string Description { get { return "Unable to perform actions for " + Duration + (Duration > 1 ? " turns." : " turn."); } }
    public override string ShortForm { get { return "STUN"; } }
    /// <summary>
    /// The getter returns "Stunned" whatever was assigned, so name-based lookups see every stun as
    /// the same status.
    /// </summary>
    public override string Name { get { return "Stunned"; } set { base.Name = value; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Negative; } }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        // the stack was saved with the parameters
        if (!reinitFromSave)
        {
            affectedUnit.StatusControl.Parameters.StunStack++;
        }
    }
    
    public override void CleanUp()
    {
        AffectedUnit.StatusControl.Parameters.StunStack--;

        base.CleanUp();
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
