/// <summary>
/// Holds the number of seconds in one hour: 3600.
/// </summary>
public static class Power2
{
	public const int SECONDS_IN_HOUR = 3600;
}
