using System;
using System.IO;
using UnityEngine;
using Xunit;

public class CutsceneTests : BattleTest
{
	// A stage not cleared yet (1-2-1) starts with its story: Ross's lines on the cutscenes panel.
	[Fact]
	public void AFirstVisitToAStoryStageShowsItsCutscene()
	{
		Server.SetAnswer("dataWorlds", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "dataWorlds.json")).Replace("1-1-3", "1-2-1"));
		var stage = StageAnswer();
		stage["StageData"]["_id"] = "1-2-1";
		Server.SetAnswer("stageStartSinglePlayer", stage.ToString());
		OpenPreBattle(2);
		Press("_startBtn");
		TapContinue();
		RunUntil(() => CutscenesPanel.Instance.IsShowing && CutscenesPanel.Instance.ContentTextMesh.text.EndsWith("Nature</color>!"));

		Assert.Equal("Ross", CutscenesPanel.Instance.TitleTextMesh.text);
	}
}
