/// <summary>
/// Unit stats; the column of UserUnitData's attribute multiplier table.
/// </summary>
public enum AttributeEnum
{
	HP,
	ATK,
	SPD,
	REC
}
