/*
 * Tests of moving on the adventure map. Pressing the portal and chapter nodes moves between worlds
 * and opens the chapter's panel. The special nodes either check the player's level or fetch the
 * battle tower stage. Results are checked through the map's current world, the requests sent, and
 * the LastVisited values saved in the user prefs.
 */
using UnityEngine;
using Xunit;

public class WorldMapTests : MenuTest
{
	[Fact]
	public void TappingNodesTravelsBetweenWorldsAndOpensTheChapter()
	{
		BootToMainMenu();
		CloseBootPopups();
		Assert.Equal(0, AdventureMap.Instance.CurWorldId);

		Press("World1PortalNode");
		RunUntil(() => AdventureMap.Instance.CurWorldId == 1);
		Assert.True(Node(AdvMapNodeType.AdventureChapter, 1).gameObject.activeSelf);
		Assert.Equal("Green Valley", Node(AdvMapNodeType.AdventureChapter, 1).TextMesh.text);
		// After the move, the player's sprite root has the same local x as the chapter node, so
		// the piece stands on that node.
		Assert.Equal(Node(AdvMapNodeType.AdventureChapter, 1).transform.localPosition.x, AdventureMap.Instance.PlayerSpriteRootTransform.localPosition.x);

		Press("Chapter1Node");
		RunUntil(() => AdventurePanel.Instance.IsShowing);
		Assert.Equal("Green Valley", AdventurePanel.Instance.SelectedChapter.Name);
		// Opening the chapter saves world 1 as the last visited world.
		Assert.Equal(1, PersistentDataController.Instance.UserPref.LastVisitedWorld);
	}

	[Fact]
	public void SpecialNodesCheckTheLevelAndPullTheTowerStage()
	{
		var user = Data("dataUser");
		user["BattleTower"]["Season"] = 19000; // last season's tower: the portal pulls this season's
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();
		CloseBootPopups();

		Press("ArenaNode");
		RunUntil(() => DialogPanel.Instance.IsShowing);
		// The booted user is below level 6, so the arena node only shows this dialog.
		Assert.Equal("You need to be level 6 before you can enter the Arena.", DialogPanel.Instance.DialogBoxText.text);
		Assert.False(ArenaPanel.Instance.IsShowing);
		// Dismisses the dialog so that the next node press reaches the map.
		DialogPanel.Instance.OkBtn.SimulateClick();
		Run(1f);

		Press("TowerPortalNode");
		RunUntil(() => AdventureMap.Instance.CurWorldId == GameGlobals.BATTLE_TOWER_WORLD_ID);
		Assert.Equal(MongoId, LastRequest("/battleTowerCurStageGet.php")["user"].ToString());
		// Entering the tower replaces the old season 19000 with the season from the server's
		// answer.
		Assert.Equal(19675, PersistentDataController.Instance.User.BattleTower.Season);
		// While in the tower, the tower stage is saved as the last visited node type. After the
		// exit it becomes the entry portal.
		Assert.Equal(AdvMapNodeType.BattleTowerStage, PersistentDataController.Instance.UserPref.LastVisitedNodeType);

		Press("TowerExitNode");
		RunUntil(() => AdventureMap.Instance.CurWorldId == 0);
		Assert.Equal(AdvMapNodeType.BattleTowerEnterPortal, PersistentDataController.Instance.UserPref.LastVisitedNodeType);
	}
}
