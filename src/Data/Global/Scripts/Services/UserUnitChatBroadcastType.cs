/// <summary>
/// The kinds of user-unit chat broadcast: Summon, Evolve, Capture.
/// </summary>
public enum UserUnitChatBroadcastType
{
	Summon,
	Evolve,
	Capture
}
