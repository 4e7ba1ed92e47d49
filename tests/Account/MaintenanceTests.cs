/*
 * Starts each test from scripted server answers and a stored account. A maintenance answer must
 * put its title and text in the dialog, and Ok must restart the client to the main menu only once.
 * The other tests check that a cheat type is reported only once, and that tampered unit stats get
 * reported.
 */
using UnityEngine;
using Xunit;

public class MaintenanceTests : AccountTest
{
	[Fact]
	public void MaintenanceAnswerShowsTheDialogAndOkRestartsTheClient()
	{
		// The plain answer is split on colons: the dialog gets the title "Server Maintenance" and
		// the text "Back in an hour.", as asserted below.
		Server.SetAnswer("dataUser", "maintenance:Maintenance:Server Maintenance: Back in an hour.", plain: true);
		// An encrypted MongoId in PlayerPrefs makes the boot pull that user's data, which is why
		// the user name is "Player" after the restart.
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Dialog.IsShowing);

		Assert.Equal("Server Maintenance", Dialog.Title.text);
		Assert.Equal("Back in an hour.", Dialog.DialogBoxText.text);
		Assert.False(UserDataService.Instance.IsUserDataPulled);

		// The real answer is put back before Ok, so the restart finds a working server.
		Server.SetAnswer("dataUser", Data("dataUser").ToString());
		Press("OkBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		Assert.Equal("Player", User.Name);
	}

	// In maintenance every call of the boot answers so; Ok restarts the client once, not once per answer.
	[Fact]
	public void OkOnAMaintenanceAnsweredByEveryBootCallRestartsOnce()
	{
		foreach (string endpoint in new[] { "dataUser", "serverTime", "dataWorlds", "dataUnits" })
			Server.SetAnswer(endpoint, "maintenance:Maintenance:Server Maintenance: Back in an hour.", plain: true);
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Dialog.IsShowing);
		Run(1f);

		foreach (string endpoint in new[] { "dataUser", "serverTime", "dataWorlds", "dataUnits" })
			Server.SetAnswer(endpoint, Data(endpoint).ToString());
		// Counting before Ok lets the assertion below require exactly one new serverTime call,
		// from the single restart.
		int serverTimeCalls = Count("/serverTime.php");
		Press("OkBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		Assert.Equal(serverTimeCalls + 1, Count("/serverTime.php"));
	}

	// The speed-hack detector's callback reports type 2; each kind of cheat is reported once.
	[Fact]
	public void RainbowReportsACheatTypeOnce()
	{
		BootToMainMenu();
		UserDataService.Instance.Rainbow(2);
		UserDataService.Instance.Rainbow(2);
		Run(2f);

		var report = LastRequest("/rainbow.php");
		Assert.Equal(2, (int)report["type"]);
		Assert.Equal(MongoId, report["user"].ToString());
		Assert.Equal(1, Count("/rainbow.php"));
	}

	// CoreGameManager checks the units' stats every turn: an attack above 1000 is reported as cheat type 1.
	[Fact]
	public void ABattleUnitWithTamperedStatsIsReported()
	{
		ChangeAnswer("dataUnits", data => data["Units"][0]["AtkBase"] = 5000);
		FirstLaunch();
		Press("StartGameBtn");
		RunUntil(() => Count("/rainbow.php") > 0);

		Assert.Equal(1, (int)LastRequest("/rainbow.php")["type"]);
	}
}
