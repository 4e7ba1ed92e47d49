/// <summary>
/// Status kinds a skill names; a bit mask (see StatusTypeHelper).
/// </summary>
[System.Flags]
public enum StatusTypeEnum
{
    Bleed = 1,
    Poison = 2,
    Stun = 4,
    Fester = 8
}
