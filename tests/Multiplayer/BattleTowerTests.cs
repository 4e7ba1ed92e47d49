using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTowerTests : PvpTest
{
	static BattleTowerStageTab Tab => BattleTowerPanel.Instance.StageTab;

	// Stage tab: the current stage's boss and co-op count; Battle with an empty team is refused; with a unit picked in
	// the inventory tab the server starts the stage and the battle is set up for the tower.
	[Fact]
	public void TheCurrentStageStartsWithTheUnitsPickedFromTheInventory()
	{
		Boot();
		OpenBattleTower();
		Assert.Equal(("LEVEL 1", "Lv 5", "3"), (Tab.StageTitleTextMesh.text, Tab.CreepsLvlSprite[0].text, Tab.CoOpCountTextmesh.text));
		Tab.BattleBtn.SimulateClick();
		Assert.Equal("Bring some units along to battle!", DialogText);

		PickTowerUnit(0, 1);
		Assert.True(Tab.gameObject.activeSelf);
		Assert.Equal("Lv 3", Tab.UnitIcons[0].LevelTextMesh.text);
		Tab.BattleBtn.SimulateClick();
		RunUntil(() => SceneTransitionTipsOverlay.Instance.AllowSceneChange);

		var request = LastRequest("/battleTowerStageStart.php");
		Assert.Equal(1, (int)request["curStageNum"]);
		Assert.Equal(new[] { "5f0a000000000000000000a1", "", "", "" }, request["unitsUsed"].Select(u => u.ToString()));
		var setup = CoreGameManager.Setup;
		Assert.Equal((WorldTypeEnum.BattleTower, "100-1-1", "5f0a0000000000000000c003", 777), (setup.WorldType, setup.StageId, setup.GameInstanceId, setup.RandomSeed));
		Assert.Equal("Level 1", setup.StageData.Name);
		Assert.Equal("5f0a000000000000000000a1", setup.Team1StartingUnits[0].MongoId);
	}

	// In the tower battle, the pause menu's Quit ends the stage uncleared: the result with the creeps' HP left goes
	// to the server, whose tower state the player keeps, and the main menu reopens the tower panel on the stage.
	[Fact]
	public void QuittingTheTowerBattleSubmitsTheUnclearedStage()
	{
		Boot();
		OpenBattleTower();
		PickTowerUnit(0, 1);
		Tab.BattleBtn.SimulateClick();
		TapToContinue("CoreGameScene");
		RunUntil(() => CoreGameManager.Instance.TurnNumber == 0 && CoreGameInputController.Instance.EnableUserInput);
		Press("MenuBtn");
		Press("_quitBtn");
		Assert.Equal("You will lose all of the coins and units captured. Are you sure?", DialogText);
		DialogPanel.Instance.OkBtn.SimulateClick();
		TapToContinue("MainMenuScene");
		RunUntil(() => BattleTowerPanel.Instance.IsShowing);

		var result = LastRequest("/battleTowerStageEnd.php");
		Assert.Equal(("5f0a0000000000000000c003", false, "SinglePlayerPve", true), (result["gameId"].ToString(), (bool)result["isStageCleared"], result["mode"].ToString(), (bool)result["isHost"]));
		Assert.Equal((0, 1), ((int)result["waveClearedTo"], (int)result["turnCount"]));
		Assert.Equal(new[] { 1f, 1f }, result["enemiesHpLeft"].Select(h => (float)h));
		Assert.Equal(2, User.BattleTower.CurStageNum);
		Assert.Equal(1, BattleTowerPanel.Instance.StageNumToDisplay);
	}

	// A cleared stage shows its chests: opening one gives its reward; the current stage's chests stay shut.
	[Fact]
	public void AClearedStagesChestGivesItsReward()
	{
		ChangeAnswer("dataUser", user => user["BattleTower"]["CurStageNum"] = 2); // the user's tower state, as the boot pulls it
		Boot();
		OpenBattleTower(stage: 1);
		Assert.False(Tab.BattleBtn.gameObject.activeSelf);
		(int coins, int tickets) = (User.Currencies.Coins, User.Currencies.ArenaTickets);
		Tab.ChestsUIItem[0].SimulateClick();
		RunUntil(() => RewardCollectionPanel.Instance.IsShowing);

		var request = LastRequest("/battleTowerOpenChest.php");
		Assert.Equal((1, 0, false), ((int)request["stageNum"], (int)request["chestIdx"], (bool)request["useGems"]));
		Assert.Equal("Arena Ticket x 2", Field<TMPro.TextMeshPro>(RewardCollectionPanel.Instance, "DialogBoxText").text);
		Assert.Equal((tickets + 2, coins), (User.Currencies.ArenaTickets, User.Currencies.Coins));

		// A second chest of the stage is paid with gems; a coin reward adds coins.
		RewardCollectionPanel.Instance.AnimateOut(true);
		Server.SetAnswer("battleTowerOpenChest", "{\"IsRareChest\": false, \"Reward\": {\"Type\": \"Coin\", \"Qty\": 300}, \"GemsLeft\": 95}");
		Tab.ChestsUIItem[1].SimulateClick();
		RunUntil(() => Count("/battleTowerOpenChest.php") == 2 && RewardCollectionPanel.Instance.IsShowing);
		Assert.True((bool)LastRequest("/battleTowerOpenChest.php")["useGems"]);
		Assert.Equal((tickets + 2, coins + 300), (User.Currencies.ArenaTickets, User.Currencies.Coins));

		RewardCollectionPanel.Instance.AnimateOut(true);
		Tab.RightBtn.SimulateClick();
		Tab.ChestsUIItem[0].SimulateClick();
		Assert.Equal("Defeat the enemies in this stage to open the treasure chests!", DialogText);
		Assert.Equal(2, Count("/battleTowerOpenChest.php"));
	}

	// A fatigued unit (used this season) is offered a fatigue reset for gems.
	[Fact]
	public void AFatiguedUnitsFatigueIsRemovedForGems()
	{
		ChangeAnswer("dataUser", user => user["BattleTower"]["UsedUnits"] = new Newtonsoft.Json.Linq.JObject { ["5f0a000000000000000000a1"] = 1 });
		Boot();
		OpenBattleTower();
		PickTowerUnit(0, 1);
		Assert.StartsWith("Remove fatigue from this Sphere for", DialogText);
		DialogPanel.Instance.OkBtn.SimulateClick();
		RunUntil(() => DialogText == "Fatigue removed!");

		Assert.Equal("5f0a000000000000000000a1", LastRequest("/battleTowerResetFatigue.php")["unitId"].ToString());
		Assert.Equal(95, User.Currencies.Gems);
		Assert.Empty(User.BattleTower.UsedUnits);
		Assert.Null(Tab.Team[0]);
	}

	// The stage tab's leaderboards and rules buttons load their tabs from the server.
	[Fact]
	public void TheLeaderboardAndRewardPoolComeFromTheServer()
	{
		Boot();
		OpenBattleTower();
		Tab.LeaderboardsBtn.SimulateClick();
		RunUntil(() => BattleTowerPanel.Instance.BattleTowerLeaderboardsTab.gameObject.activeSelf);

		var top = (BattleTowerLeaderboardsTabScrollItem)Field<tk2dUIQuickScrollableArea>(BattleTowerPanel.Instance.BattleTowerLeaderboardsTab, "_quickScroll").ScrollListItemInstances[0];
		Assert.Equal(("1", "Climber", "10", "Lv 7 / 40 Turns taken"), (top.RankingTextMesh.text, top.NameTextMesh.text, top.StageTextMesh.text, top.TurnsTextMesh.text));
		Assert.Equal("5", Field<TMPro.TextMeshPro>(BattleTowerPanel.Instance.BattleTowerLeaderboardsTab, "_rankCountTextMesh").text);

		BattleTowerPanel.Instance.BackBtn.SimulateClick();
		Tab.RulesAndRewardsBtn.SimulateClick();
		RunUntil(() => BattleTowerPanel.Instance.BattleTowerRulesAndRewardsTab.gameObject.activeSelf);
		var icons = BattleTowerPanel.Instance.BattleTowerRulesAndRewardsTab.GetComponentsInChildren<BattleTowerRulesAndRewardsTabRewardIcon>(true);
		Assert.Equal(new[] { -120f, 0f, 120f }, icons.Select(i => i.transform.localPosition.x).OrderBy(x => x));
		Assert.Equal(1, Count("/battleTowerRewardPoolGet.php"));
	}
}
