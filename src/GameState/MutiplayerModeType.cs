/// <summary>
/// Which play modes a chapter allows.
/// </summary>
public enum MutiplayerModeType
{
	Both,
	SingleOnly,
	MultiOnly
}
