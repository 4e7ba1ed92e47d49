/*
 * Checks how calls meet server failures. An error answer is asked again until a real one comes. A
 * lost connection shows a Connection Error dialog whose Ok retries against a server restarted on
 * the same port. An unknown account is dropped from PlayerPrefs, so the first screen starts over.
 */
using System;
using UnityEngine;
using Xunit;

public class ServiceRulesTests : AccountTest
{
	[Fact]
	public void AnErrorAnswerIsAskedAgainUntilTheServerAnswers()
	{
		Server.SetAnswer("dataUnits", "error: database busy", plain: true);
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		Run(5f);
		// Five seconds of error answers must bring at least three tries, and the unit data stays
		// uninitialised meanwhile.
		Assert.True(Count("/dataUnits.php") >= 3);
		Assert.False(UnitDataService.Instance.IsInitialised);

		Server.SetAnswer("dataUnits", Data("dataUnits").ToString());
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		Assert.True(UnitDataService.Instance.IsInitialised);
	}

	[Fact]
	public void AFailedCallOffersRetryAndRetryReachesTheServerWhenItIsBack()
	{
		BootToMainMenu();
		Press("NameChangeBtn");
		RunUntil(() => SolvaraMonoSingletonPanel<ChangeNamePanel>.Instance.IsShowing);
		Press("NameInput");
		Type("NewName");
		// The port is kept so the new GameServer listens at the same Url the game still calls.
		int port = new Uri(Server.Url).Port;
		Server.Dispose();
		Press("ConfirmBtn");
		RunUntil(() => Dialog.IsShowing);
		Assert.Equal("Connection Error", Dialog.Title.text);
		Assert.Equal("Player", User.Name);

		using var back = new GameServer(port);
		back.Start();
		Press("OkBtn");
		RunUntil(() => User.Name == "NewName");
	}

	[Fact]
	public void AnAccountTheServerDoesNotKnowIsDroppedAndTheGameStartsOver()
	{
		Server.SetAnswer("dataUser", "error: invalid user", plain: true);
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Count("/dataUser.php") > 0 && PlayerPrefs.GetString("MongoId") == "");
		Press("ConfirmBtn"); // the language is asked again on the restarted first screen

		RunUntil(() => GameObject.Find("StartGameBtn")?.activeInHierarchy == true);
		Assert.Null(User.MongoId);
		Assert.Equal(Language.English, User.PreferredLanguage);
		Assert.Equal("PreLoadScene", Application.loadedLevelName);
	}
}
