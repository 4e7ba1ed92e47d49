/// <summary>
/// The player's language. The number is stored and sent to the server (chat channel = language number, from 1).
/// </summary>
public enum Language
{
	Undefined,
	English,
	Arabic,
	ChineseSimplified,
	ChineseTraditional,
	Vietnamese,
	Thai
}
