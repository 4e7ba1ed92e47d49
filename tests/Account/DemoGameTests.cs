/*
 * Checks that, on a new device, the first screen's Start button opens the demo battle in
 * CoreGameScene with a preset line-up and the tutorial showing, without asking the server for a
 * stage.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DemoGameTests : AccountTest
{
	[Fact]
	public void StartButtonRunsTheDemoBattleWithItsPresetStage()
	{
		FirstLaunch();
		Press("StartGameBtn");
		RunUntil(() => Application.loadedLevelName == "CoreGameScene" && CoreGameManager.Instance.TurnNumber >= 0);
		Run(2f);

		var game = CoreGameManager.Instance;
		// Assert.Equal compares the sequences in order, so the units must come as 1, 5, 9 and the
		// creeps as 9, 5.
		Assert.Equal(new[] { 1, 5, 9 }, game.Team1PlayerUnits.Select(u => u.AssignedUnitData.Id));
		Assert.Equal(new[] { 9, 5 }, game.CreepUnits.Select(c => c.AssignedUnitData.Id));
		Assert.True(SolvaraMonoSingletonPanel<CoreGameTutorialPanel2>.Instance.IsShowing);
		Assert.Equal("Ross", SolvaraMonoSingletonPanel<CoreGameTutorialPanel2>.Instance.GetComponentsInChildren<TMPro.TextMeshPro>(true).First(t => t.name == "_nameTextMesh").text);
		Assert.Equal(0, Count("/stageStartSinglePlayer.php"));
	}
}
