using UnityEngine;

// Menu tests: the fixture's boot, with the host's part of the scene's prefabs (the adventure map's worlds and
// nodes) set before the scene starts.
public abstract class MenuTest : GameTest
{
	// BootToMainMenu, with the map prefab's worlds as the scene holds them: world 0 (portal to world 1, Arena, CoOp,
	// Events, tower portal), world 1 (chapter 1) and the battle tower world (stage 1, exit portal).
	protected void BootWithMap()
	{
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		var worlds = Field<AdventureMapWorld[]>(AdventureMap.Instance, "_worlds");
		SetWorld(worlds[0], 0, (AdvMapNodeType.WorldPortal, 1, 1), (AdvMapNodeType.Arena, 0, 0), (AdvMapNodeType.CoOp, 0, 0),
			(AdvMapNodeType.Events, 0, 0), (AdvMapNodeType.BattleTowerEnterPortal, 0, 0));
		SetWorld(worlds[1], 1, (AdvMapNodeType.AdventureChapter, 1, 1), (AdvMapNodeType.AdventureChapter, 1, 2));
		SetWorld(worlds[2], GameGlobals.BATTLE_TOWER_WORLD_ID, (AdvMapNodeType.BattleTowerStage, 100, 1),
			(AdvMapNodeType.BattleTowerExitPortal, 100, 0));
		worlds[3].WorldId = worlds[4].WorldId = -1;
		Run(2f);
	}

	static void SetWorld(AdventureMapWorld world, int id, params (AdvMapNodeType type, int worldId, int nodeId)[] nodes)
	{
		world.WorldId = id;
		world.Nodes = world.Nodes[..nodes.Length];
		for (int i = 0; i < nodes.Length; i++)
		{
			world.Nodes[i].NodeType = nodes[i].type;
			world.Nodes[i].GoToNodeType = AdvMapNodeType.AdventureChapter;
			world.Nodes[i].WorldId = nodes[i].worldId;
			world.Nodes[i].NodeId = nodes[i].nodeId;
		}
	}

	protected static AdventureMapNode Node(AdvMapNodeType type, int worldId = 0) =>
		AdventureMap.Instance.FindNode(worldId, type, type == AdvMapNodeType.AdventureChapter || type == AdvMapNodeType.WorldPortal ? 1 : 0);

	// Closes the panel the boot's popups left open (the login calendar).
	protected void CloseBootPopups()
	{
		Run(3f);
		while (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel != null || StackablePanelStacks.Stacks[0] != null)
		{
			Press("HomeBtn");
			Run(2f);
		}
	}
}
