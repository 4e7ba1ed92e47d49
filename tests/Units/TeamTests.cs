/*
 * Tests for choosing units for team slots and locking units, all run through simulated taps on the
 * units panels. Each test boots a player, sometimes with extra units added to the server user
 * through BootWith and AddUnit. It then walks UnitsPanel, TeamPanel and UnitsInventoryPanel with
 * OpenUnits and TapUnit. Finally it checks the player's User state, the last body sent to
 * /unitsSetTeams.php and the text shown on the panels.
 */
using System.Linq;
using Xunit;

public class TeamTests : UnitsGameTest
{
	/// <summary>
	/// Unit id that BootWith adds to the server user in tests needing a unit outside any team.
	/// </summary>
	const string Spare = "5f0a000000000000000000a4";

	// UnitsPanel's team button, then a team slot, then a unit of the inventory.
	void PickForEmptySlot()
	{
		OpenUnits("TeamSetupBtn");
		// Team row 0, slot 3; both team tests then read TeamData[0][3].
		TeamPanel.Instance.ScrollItems[0].UnitIcons[3].Btn.SimulateClick();
		// Lets TeamPanel hand over to the inventory grid before the unit is tapped.
		Run(1f);
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Spare);
	}

	[Fact]
	public void ATeamSlotTakesTheChosenUnit()
	{
		// Exp 0 is why the slot's level text is expected to read "Lv 1".
		BootWith(u => AddUnit(u, Spare, 5, 0));
		PickForEmptySlot();
		RunUntil(() => Count("/unitsSetTeams.php") > 0);

		Assert.Equal(Spare, User.TeamData[0][3]);
		Assert.Equal(Spare, LastRequest("/unitsSetTeams.php")["teamData"][0][3].ToString());
		Assert.True(TeamPanel.Instance.IsShowing);
		Assert.Equal("Lv 1", TeamPanel.Instance.ScrollItems[0].UnitIcons[3].LevelTextMesh.text);
	}

	[Fact]
	public void AUnitOverTheTeamCostIsRefused()
	{
		// The team already holds three cost-13 units.
		BootWith(u => { foreach (var unit in u["Units"]) unit["UnitNum"] = 4; AddUnit(u, Spare, 5, 0); });
		PickForEmptySlot();
		// A fixed wait is used because a refused pick sends no request for RunUntil to wait on.
		Run(1f);

		// The null-conditional skips grid icons that carry no unit.
		var icon = Icons(UnitsInventoryPanel.Instance.UnitSelectionGrid).First(i => i.AssociatedPlayerUnitData?.MongoId == Spare);
		Assert.Equal("COST", icon.CenterTextMesh.text);
		Assert.True(UnitsInventoryPanel.Instance.IsShowing);
		Assert.Null(User.TeamData[0][3]);
		Assert.Equal(0, Count("/unitsSetTeams.php"));
	}

	[Fact]
	public void LockingAUnitInItsDetailsSendsTheLockList()
	{
		BootToMainMenu();
		OpenUnits("ViewInventoryBtn");
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, "5f0a000000000000000000a2");
		Tap(UnitDescriptionPanel.Instance, "_lockToggle");
		Tap(UnitDescriptionPanel.Instance, "_backBtn");
		// Waits only after the back tap, then expects a lock list holding just this one id.
		RunUntil(() => Count("/unitsSetTeams.php") > 0);

		Assert.Equal(new[] { "5f0a000000000000000000a2" }, LastRequest("/unitsSetTeams.php")["lockData"].ToObject<string[]>());
		Assert.True(User.Units.Single(u => u.MongoId == "5f0a000000000000000000a2").Lock);
		Assert.True(UnitsInventoryPanel.Instance.IsShowing);
	}
}
