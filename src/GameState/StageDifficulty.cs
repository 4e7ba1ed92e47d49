/// <summary>
/// Stage difficulty levels (AdventurePanel shows them as NORMAL, HARD, INSANE).
/// </summary>
public enum StageDifficulty
{
	Normal,
	Hard,
	Insane
}
