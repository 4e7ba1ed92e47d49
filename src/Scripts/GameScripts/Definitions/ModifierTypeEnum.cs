/// <summary>
/// Stats a skill modifies; a bit mask (see ModifierTypeHelper).
/// </summary>
[System.Flags]
public enum ModifierTypeEnum
{
    ATK = 1,
    DEF = 2,
    SPD = 4,
    REC = 8,
    HP = 16
}
