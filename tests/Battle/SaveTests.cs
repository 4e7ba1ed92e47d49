using System.Linq;
using UnityEngine;
using Xunit;

public class SaveTests : BattleTest
{
	// Each player turn starts with a save of the battle; the save matches the battle until something drifts.
	[Fact]
	public void EveryTurnIsSavedAndTheSaveIsCheckedAgainstTheBattle()
	{
		StartStage();
		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);

		var save = PersistentDataController.Instance.SaveGame;
		Assert.Equal(1, save.TurnNum);
		Assert.Equal(1, save.Team1ActiveUnitIdx);
		Assert.Equal(Game.CreepUnits.Select(c => c.CurHp), save.CreepUnitsSaveState.Select(c => c.CurHp));
		Assert.Equal(Game.Team1PlayerUnits[0].transform.localPosition, save.Team1PlayerUnitsState[0].Position);
		Assert.True(Game.CheckDataIntegrityWithSaveGame(save));

		save.CreepUnitsSaveState[0].CurHp++;
		Assert.False(Game.CheckDataIntegrityWithSaveGame(save));
		save.CreepUnitsSaveState[0].CurHp--;
		save.Team1PlayerUnitsState[2].Position += new Vector3(5, 0, 0);
		Assert.False(Game.CheckDataIntegrityWithSaveGame(save));
	}

	// The app is closed mid-battle; on the next launch the player resumes the saved turn.
	[Fact]
	public void ABattleLeftMidwayIsResumedOnTheNextLaunch()
	{
		StartStage();
		Shoot(Game.CreepUnits[0].transform.position);
		WaitForPlayerTurn(1);
		int creepHp = Game.CreepUnits[0].CurHp;
		UnityHost.SendMessageToAll("OnApplicationPause", true);
		UnityHost.Reset();
		Program.Start(Server.Url, UnityHost.PersistentDataPath);

		Application.LoadLevel("PreLoadScene");
		RunUntil(() => DialogPanel.Instance.IsShowing && DialogText.Contains("resume"));
		Press("OkBtn");
		WaitForPlayerTurn(1);

		Assert.Equal(creepHp, Game.CreepUnits[0].CurHp);
		Assert.Equal(Game.Team1PlayerUnits[1], Game.CurActivePlayerUnit);
		Assert.Equal(1, PersistentDataController.Instance.SaveGame.ResumeCount);
	}

	// A won battle is saved as over: the player leaves the app mid-battle (the pause saves the battle), comes back and
	// wins; when the app is then closed without a pause (it crashed), the next launch does not offer to resume it.
	[Fact]
	public void AWonBattleIsNotOfferedOnTheNextLaunch()
	{
		StartStage();
		UnityHost.SendMessageToAll("OnApplicationPause", true);
		UnityHost.SendMessageToAll("OnApplicationPause", false);
		while (!StageEndPanel.Instance.IsShowing && Game.TurnNumber < 20) StrikeFirstCreep();
		Run(1f);
		UnityHost.Reset();
		Program.Start(Server.Url, UnityHost.PersistentDataPath);

		Application.LoadLevel("PreLoadScene");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene" || DialogPanel.Instance.IsShowing && DialogText.Contains("resume"));
		Assert.Equal("MainMenuScene", Application.loadedLevelName);
		Assert.Null(PersistentDataController.Instance.SaveGame);
	}
}
