/// <summary>
/// What a node of the adventure map opens; AdventureChapter (the default) is a chapter, the others are special nodes.
/// </summary>
public enum AdvMapNodeType
{
	AdventureChapter,
	WorldPortal,
	Arena,
	CoOp,
	Events,
	LiveDuel,
	HallOfFame,
	BattleTowerStage,
	BattleTowerEnterPortal,
	BattleTowerExitPortal
}
