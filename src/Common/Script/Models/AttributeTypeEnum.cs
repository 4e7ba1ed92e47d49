/// <summary>
/// Stat leaning of a user unit; the row of UserUnitData's attribute multiplier table.
/// </summary>
public enum AttributeTypeEnum
{
	Balance,
	Sturdy,
	Fierce,
	Swift,
	Vital,
	Very_Sturdy,
	Very_Fierce,
	Very_Swift,
	Very_Vital
}
