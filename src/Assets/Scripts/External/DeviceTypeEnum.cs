/// <summary>
/// Device platform kinds; Android is its only member.
/// </summary>
public enum DeviceTypeEnum
{
	Android
}
