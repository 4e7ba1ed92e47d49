/*
 * Two tests cover the single-player stage start. The first reads the request the start sent and
 * checks the battle that the game built from the server's answer. The second has the server refuse
 * the start and checks that the menu stays where it was.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StageTests : BattleTest
{
	[Fact]
	public void StartButtonStartsTheStageFromTheServersAnswer()
	{
		StartStage();

		// LastRequest returns the decrypted body of the latest call to this endpoint, and fails
		// the test if the call never came.
		var request = LastRequest("/stageStartSinglePlayer.php");
		Assert.Equal("1-1-1", request["stage"].ToString());
		Assert.Equal("1", request["world"].ToString());
		Assert.Equal(27, User.Currencies.Stamina);
		Assert.Equal("5f0a0000000000000000c001", CoreGameManager.Setup.GameInstanceId);
		Assert.Equal(12345, CoreGameManager.Setup.RandomSeed);
		// Empty team slots are null, so they are dropped before the unit numbers are compared.
		Assert.Equal(new[] { 1, 5, 9 }, Game.Team1PlayerUnits.Where(u => u != null).Select(u => u.AssignedUserUnitData.UnitNum));
		Assert.Equal(new[] { 9, 5 }, Game.CreepUnits.Select(c => c.AssignedCreepUnitData.UnitNum));
		Assert.Equal(0, Game.WaveNumber);
		Assert.Equal(Game.Team1PlayerUnits[0], Game.CurActivePlayerUnit);
	}

	// The server refuses the start: the loading screen closes on the stage's team choice, not on the arena.
	[Fact]
	public void RefusedStartStaysOnTheTeamChoice()
	{
		Server.SetAnswer("stageStartSinglePlayer", "error:insufficient stamina", true);
		OpenPreBattle();
		RunUntil(() => MainMenuManager.Instance.PopUpQueue.Count == 0); // the menu's popups are done
		Press("_startBtn");
		// The test waits for the single refused request, then gives the menu three game seconds to
		// react before it checks that nothing moved on.
		RunUntil(() => Count("/stageStartSinglePlayer.php") == 1);
		Run(3f);

		Assert.False(SceneTransitionTipsOverlay.Instance.IsShowing);
		Assert.Null(ArenaPanel.Reference);
		Assert.Same(PreBattlePanel.Instance, Shown);
		Assert.Equal("MainMenuScene", Application.loadedLevelName);
	}
}
