/*
 * Drives the main menu's name change panel. A first rename is free, goes to accountRename and
 * reloads through PreLoadScene. A second rename with 99 gems shows the 100-gem cost and the
 * purchase prompt, and calls nothing.
 */
using UnityEngine;
using Xunit;

public class RenameTests : AccountTest
{
	[Fact]
	public void FirstRenameIsFreeAndReloadsTheGame()
	{
		BootToMainMenu();
		Press("NameChangeBtn");
		var panel = SolvaraMonoSingletonPanel<ChangeNamePanel>.Instance;
		RunUntil(() => panel.IsShowing);
		Assert.Equal("1st time FREE", panel.CostTextmesh.text);
		Press("NameInput");
		Type("Emberlord");
		Press("ConfirmBtn");
		RunUntil(() => Dialog.IsShowing);

		Assert.Equal("Emberlord", LastRequest("/accountRename.php")["name"].ToString());
		Assert.Equal("Success", Dialog.Title.text);
		Assert.Equal("Emberlord", User.Name);
		Assert.Equal(1, User.TotalNameChanges);

		Press("OkBtn");
		// The reload passes through PreLoadScene before it returns to the main menu, so the two
		// scenes are waited for in turn.
		RunUntil(() => Application.loadedLevelName == "PreLoadScene");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
	}

	[Fact]
	public void ASecondRenameNeedsAHundredGems()
	{
		ChangeAnswer("dataUser", user => { user["TotalNameChanges"] = 1; user["Currencies"]["Gems"] = 99; });
		// The mail pull carries currencies as well, so both answers hold 99 gems, one short of the
		// cost.
		ChangeAnswer("mailGet", mail => mail["Currencies"]["Gems"] = 99);
		BootToMainMenu();
		Press("NameChangeBtn");
		var panel = SolvaraMonoSingletonPanel<ChangeNamePanel>.Instance;
		RunUntil(() => panel.IsShowing);
		Press("NameInput");
		Type("NewName");
		Press("ConfirmBtn");
		RunUntil(() => Dialog.IsShowing);

		Assert.Equal("100", panel.CostTextmesh.text);
		Assert.Equal("Not enough gems...\nDo you wish to purchase some?", Dialog.DialogBoxText.text);
		Assert.Equal(0, Count("/accountRename.php"));
	}
}
