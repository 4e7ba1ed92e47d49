/// <summary>
/// How the units inventory is sorted; the sort buttons step through the 9 values in order.
/// </summary>
public enum InventoryFilterEnum
{
	ATK,
	COST,
	ELEM,
	HP,
	LVL,
	RARE,
	REC,
	SPD,
	TIME
}
