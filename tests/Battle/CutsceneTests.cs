using Xunit;

public class CutsceneTests : BattleTest
{
	// A stage not cleared yet (1-2-1, chapter 2's first) starts from its own answer with its story: Ross's lines on
	// the cutscenes panel.
	[Fact]
	public void AFirstVisitToAStoryStageShowsItsCutscene()
	{
		OpenPreBattle(1);
		Press("_startBtn");
		TapContinue();
		RunUntil(() => CutscenesPanel.Instance.IsShowing && CutscenesPanel.Instance.ContentTextMesh.text.EndsWith("Nature</color>!"));

		Assert.Equal("1-2-1", CoreGameManager.Setup.StageData.Id);
		Assert.Equal("Ross", CutscenesPanel.Instance.TitleTextMesh.text);
	}

	// Stage 2-1-1's cutscene has no lines: the stage starts as one without a cutscene does.
	[Fact]
	public void AStoryStageWithoutLinesStarts()
	{
		ChangeAnswer("dataWorlds", worlds => worlds["Worlds"][0]["Chapters"][0]["Stages"][0]["_id"] = "2-1-1");
		StartStage();

		Assert.Equal("2-1-1", LastRequest("/stageStartSinglePlayer.php")["stage"].ToString());
	}
}
