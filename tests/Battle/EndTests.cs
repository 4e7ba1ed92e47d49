using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class EndTests : BattleTest
{
	// A creep beside the third unit that jabs the team dead on the creeps' first turn (7 jabs of 300, each
	// halved by the unit's ToughPS).
	static JObject DeadlyStage()
	{
		var stage = StageAnswer();
		var creep = stage["StageData"]["CreepWaves"][0]["Creeps"][0];
		creep["X"] = 810;
		creep["Y"] = 700;
		creep["Atk"] = 200;
		creep["FS"][0]["Cd"] = 1;
		return stage;
	}

	// The second wave's creep is captured for sure (unit 2, one the player does not own yet).
	static JObject CaptureStage()
	{
		var stage = StageAnswer();
		stage["StageData"]["CreepWaves"][1]["Creeps"][0]["CaptureData"][0]["Chance"] = 1;
		return stage;
	}

	[Fact]
	public void VictoryUploadsTheResultAndShowsTheStageEnd()
	{
		StartStage(CaptureStage());
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();

		var request = LastRequest("/stageComplete.php");
		Assert.Equal("1-1-1", request["stage"].ToString());
		Assert.Equal("5f0a0000000000000000c001", request["gameId"].ToString());
		Assert.True(Field<GameObject>(StageEndPanel.Instance, "_victoryTitleGO").activeSelf);
		Assert.False(Field<tk2dUIItem>(StageEndPanel.Instance, "_reviveBtn").gameObject.activeSelf);

		// The rewards count up (the player reaches level 6) and the captured new unit shows; once it is closed, OK and
		// "Tap to Continue" lead back to the main menu, which pulls the mail again.
		Press("UserLevelUpDialogPanel/_backBtn");
		RunUntil(() => UnitDescriptionPanel.Reference != null && UnitDescriptionPanel.Instance.IsShowing);
		UnitDescriptionPanel.Instance.BackBtn.SimulateClick();
		RunUntil(() => !Field<bool>(StageEndPanel.Instance, "_disableOkBtn"));
		Run(15f); // past a minute since the boot's mail pull: the menu pulls the mail again
		Press("_okBtn");
		TapContinue();
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		RunUntil(() => Count("/mailGet.php") == 2);
	}

	// A win whose upload the server refuses (the game instance expired) still leads back to the main menu.
	[Fact]
	public void AWinTheServerRefusesStillLeadsBackToTheMenu()
	{
		Server.SetAnswer("stageComplete", "error:expired", plain: true);
		StartStage(CaptureStage());
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();

		Press("UserLevelUpDialogPanel/_backBtn");
		RunUntil(() => UnitDescriptionPanel.Reference != null && UnitDescriptionPanel.Instance.IsShowing);
		UnitDescriptionPanel.Instance.BackBtn.SimulateClick();
		RunUntil(() => !Field<bool>(StageEndPanel.Instance, "_disableOkBtn"));
		Press("_okBtn");
		TapContinue();
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
	}

	// A win that takes a level 9 player (6 exp short of level 10) up a level: the level-up dialog while the exp counts
	// up, then, after OK, the review prompt; "No" stops it on the server.
	[Fact]
	public void AWinThatLevelsUpShowsItThenAsksForAReview()
	{
		ChangeAnswer("dataUser", user => {
			user["Progression"]["Exp"] = 2450;
			user["Records"]["ServerUpdated"]["ArenaStagesAttempted"] = 1; // past the arena's tutorial
		});
		StartStage(CaptureStage());
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();

		RunUntil(() => UserLevelUpDialogPanel.Reference != null && UserLevelUpDialogPanel.Instance.IsShowing);
		Assert.Equal("Level 10", Field<TMPro.TextMeshPro>(UserLevelUpDialogPanel.Instance, "_levelTextMesh").text);
		Press("UserLevelUpDialogPanel/_backBtn");
		RunUntil(() => UnitDescriptionPanel.Reference != null && UnitDescriptionPanel.Instance.IsShowing);
		Press("UnitDescriptionPanel/_backBtn");
		RunUntil(() => !Field<bool>(StageEndPanel.Instance, "_disableOkBtn"));
		Press("StageEndPanel/_okBtn");
		RunUntil(() => AskForReviewPanel.Reference != null && AskForReviewPanel.Instance.IsShowing);
		Press("_noBtn");
		RunUntil(() => Count("/stopAskForReview.php") > 0);
		Assert.Equal(int.MaxValue, PersistentDataController.Instance.UserPref.AskForReviewHibernateTimestamp);
	}

	// Each creep's capture roll picks the entry it lands in: with nine even entries for unit 9 before one for unit 5, a
	// roll lands in one of unit 9's nine times in ten.
	[Fact]
	public void ACaptureRollPicksTheEntryItLandsIn()
	{
		var entries = new JArray();
		for (int i = 0; i < 10; i++) entries.Add(new JObject { ["UnitNum"] = i < 9 ? 9 : 5, ["Chance"] = 0.1 });
		var stage = StageAnswer();
		foreach (var wave in stage["StageData"]["CreepWaves"])
			foreach (var creep in wave["Creeps"])
				creep["CaptureData"] = entries;
		StartStage(stage);
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();

		Assert.Equal(3, CoreGameManager.Earnings.CapturedUnits.Count);
		Assert.Contains(CoreGameManager.Earnings.CapturedUnits, u => u.UnitNum == 9);
	}

	// The record of captures in one stage counts them all, not those of one turn: three creeps caught for sure, the boss a
	// wave after the others, make a stage of three.
	[Fact]
	public void CapturesCountForTheWholeStage()
	{
		var stage = StageAnswer();
		foreach (var wave in stage["StageData"]["CreepWaves"])
			foreach (var creep in wave["Creeps"])
				creep["CaptureData"][0]["Chance"] = 1;
		StartStage(stage);
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();

		Assert.Equal(3, User.Records.ClientUpdated.OneStageMostUnitsCaptured);
	}

	[Fact]
	public void DefeatOffersARevivePaidWithGems()
	{
		StartStage(DeadlyStage());
		Shoot(new Vector2(270, 0), 150f);
		RunUntil(() => StageEndPanel.Instance.IsShowing);
		Assert.Equal(0, Game.Team1CurHP);
		Assert.True(Field<GameObject>(StageEndPanel.Instance, "_defeatTitleGO").activeSelf);

		Press("_reviveBtn");
		RunUntil(() => Game.Team1CurHP > 0);

		Assert.Equal(Game.Team1MaxHP, Game.Team1CurHP);
		Assert.Equal(90, User.Currencies.Gems);
		Assert.Equal(1, CoreGameManager.Setup.ReviveCount.Value);
		Assert.Equal("5f0a0000000000000000c001", LastRequest("/stageRevive.php")["gameId"].ToString());
		Assert.False(StageEndPanel.Instance.IsShowing);
	}

	// With fewer gems than the revive costs, the dialog's OK opens the gem shop.
	[Fact]
	public void AReviveShortOfGemsOpensTheGemShop()
	{
		ChangeAnswer("dataUser", user => user["Currencies"]["Gems"] = 4);
		ChangeAnswer("mailGet", mail => mail["Currencies"]["Gems"] = 4); // the mail pull's currencies too
		StartStage(DeadlyStage());
		Shoot(new Vector2(270, 0), 150f);
		RunUntil(() => StageEndPanel.Instance.IsShowing);
		Press("_reviveBtn");
		RunUntil(() => DialogText == "You have insufficient gems. Do you wish to purchase some?");
		Press("OkBtn");
		RunUntil(() => ShopPanel.Reference != null && ShopPanel.Instance.IsShowing);

		Assert.Equal(ShopPanel.SelectionStateEnum.Gems, Field<ShopPanel.SelectionStateEnum>(ShopPanel.Instance, "_selectionState"));
		Assert.True(Field<tk2dUIQuickScrollableArea>(ShopPanel.Instance, "_quickScroll").ScrollListItemInstances.Length > 0);
		Assert.Equal(0, CoreGameManager.Setup.ReviveCount.Value);
	}

	[Fact]
	public void QuittingFromTheMenuReportsAnIncompleteGame()
	{
		StartStage();
		Press("MenuBtn");
		Run(0.5f);
		Assert.Equal("Wave 1/2", Field<TMPro.TextMeshPro>(CoreGameMenuPanel.Instance, "_waveTextMesh").text);

		Press("_quitBtn");
		Run(0.5f);
		Assert.Equal("You will lose all of the coins and units captured. Are you sure?", DialogText);
		Press("OkBtn");
		TapContinue();
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");

		Assert.Equal("1-1-1", LastRequest("/stageQuit.php")["stageId"].ToString());
		Assert.Null(PersistentDataController.Instance.SaveGame);
	}
}
