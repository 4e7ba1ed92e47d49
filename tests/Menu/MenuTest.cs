using UnityEngine;

// Menu tests: the map's nodes and the panels the boot leaves open.
public abstract class MenuTest : GameTest
{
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
