/*
 * These tests cover the main menu's bars. The bottom bar's buttons open their panels and Home
 * closes them. The top bar shows the booted user's data and the stamina regained while away. The
 * map's shortcut buttons open their panels.
 */
using UnityEngine;
using Xunit;

public class MenuBarTests : MenuTest
{
	[Fact]
	public void BottomBarButtonsOpenTheirPanels()
	{
		BootToMainMenu();
		CloseBootPopups();
		var opened = new (string button, PanelBase panel)[] {
			("UnitsBtn", UnitsPanel.Instance), ("ShopBtn", ShopPanel.Instance), ("SummonBtn", SummonPanel.Instance),
			("FriendsBtn", SocialPanel.Instance), ("SettingsBtn", SettingsPanel.Instance) };
		foreach (var (button, panel) in opened)
		{
			Press(button);
			Run(1f);
			Assert.True(panel.IsShowing, button);
			Assert.Same(panel, NonStackablePanelCurrentDisplay.CurrentDisplayedPanel);
			Press("HomeBtn");
			Run(1f);
			// Home leaves no non-stackable panel on display, so each button is tried from the bare
			// map.
			Assert.Null(NonStackablePanelCurrentDisplay.CurrentDisplayedPanel);
		}
		var bgs = MainMenuBtmBar.Instance.BtnsBg;
		// After the last Home, the Home button's background uses the selected sprite, whose id is
		// looked up by name on the first background.
		Assert.Equal(bgs[0].GetSpriteIdByName("buttonBottomBarSelected"), bgs[(int)MainMenuBtmBar.Buttons.Home].spriteId);
	}

	[Fact]
	public void TopBarShowsTheUsersDataAndRegainsStamina()
	{
		var user = Data("dataUser");
		user["Currencies"]["Stamina"] = 10;
		user["Currencies"]["LastStamRegen"] = 1700000000 - 650; // two 5-minute regens and 50 s passed
		user["CalendarRecords"]["LastCalendarCollectionTimestamp"] = 1700000000; // no login gift today
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();

		var bar = MainMenuTopBar.Instance;
		Assert.Equal(("Lv5", "Player", "5,000", "100", "200"),
			(bar.LevelTextMesh.text, bar.NameTextMesh.text, bar.CoinsTextMesh.text, bar.GemsTextMesh.text, bar.OrbsTextMesh.text));
		// 10 stamina plus two regens gives 12 of 18.
		Assert.Equal("12/18", bar.StaminaTextMesh.text);
		// The regen time moves forward by the two whole 5-minute regens only: 1700000000 - 650 +
		// 600 leaves the 50 s counting toward the next regen.
		Assert.Equal(1700000000 - 50, PersistentDataController.Instance.User.Currencies.LastStamRegen);

		// The gem text follows a change to the user's currency with no reload and uses a thousands
		// separator.
		PersistentDataController.Instance.User.Currencies.Gems = 1234;
		Assert.Equal("1,234", bar.GemsTextMesh.text);
	}

	[Fact]
	public void MapShortcutsOpenMailMissionsAndCoOp()
	{
		BootToMainMenu();
		CloseBootPopups();
		foreach (var (button, panel) in new (string, PanelBase)[] {
			("_mailBtn", MailPanel.Instance), ("_missionBtn", MissionPanel.Instance), ("_coOpHotkey", CoOpPanel.Instance) })
		{
			Press(button);
			Run(1f);
			Assert.True(panel.IsShowing, button);
			Press("HomeBtn");
			Run(1f);
		}
	}
}
