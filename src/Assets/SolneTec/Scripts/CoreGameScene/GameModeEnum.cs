/// <summary>
/// The kind of battle; the demo battle runs as SinglePlayerPve (the default).
/// </summary>
public enum GameModeEnum
{
	SinglePlayerPve,
	Coop,
	Arena,
	Duel
}
