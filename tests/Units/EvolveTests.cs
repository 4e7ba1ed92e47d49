/*
 * Checks evolving a unit: a max-level base unit and one material unit are selected and the evolve
 * is sent, or refused before any request. SelectMaterialForBase opens the evolve view, taps the
 * base in the inventory grid and the material in the evolve grid, after BootWith has set up the
 * user data.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class EvolveTests : UnitsGameTest
{
	const string Base = "5f0a000000000000000000a1", Material = "5f0a000000000000000000a5";

	void SelectMaterialForBase()
	{
		OpenUnits("EvolveBtn");
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Base);
		TapUnit(EvolvePanel.Instance.UnitsSelectionGrid, Material);
	}

	[Fact]
	public void EvolvingAMaxLevelUnitReplacesIt()
	{
		// The evolved form is one the game announces in chat.
		var units = Data("dataUnits");
		// Marks the second unit data entry for announcement, so the evolve also sends a chat
		// message naming it.
		units["Units"][1]["IsToastWhenSummon"] = 1;
		Server.SetAnswer("dataUnits", units.ToString());
		BootWith(u => { u["Units"][0]["Exp"] = 1000000; AddUnit(u, Material, 5, 0); });
		SelectMaterialForBase();
		Tap(EvolvePanel.Instance, "EvolveBtn");
		TapDialogOk();
		RunUntil(() => FusionAnimationPanel.Reference != null && FusionAnimationPanel.Instance.IsShowing);
		RunUntil(() => Count("/chatSendNGet.php") > 0);

		var request = LastRequest("/unitsEvolve.php");
		Assert.Equal(Base, request["unitId"].ToString());
		Assert.Equal(2, (int)request["evoToUnitNum"]);
		Assert.Equal(new[] { Material }, request["seedIds"].ToObject<string[]>());
		// OrderBy is stable and sorts false before true, so units 5 and 9 come first in their own
		// order and the rest follow, among them the evolved unit 2.
		Assert.Equal(new[] { 5, 9, 2 }, User.Units.Select(u => u.UnitNum).OrderBy(n => n != 5 && n != 9).ToArray());
		// The evolved unit takes the base's place in the first team and as leader, under its new
		// id.
		Assert.Equal("5f0a000000000000000000a4", User.TeamData[0][0]);
		Assert.Equal("5f0a000000000000000000a4", User.LeaderUnit.MongoId);
		// Coins fall from 5000 to 4000, a drop of 1000; the next test's 900 coins are refused.
		Assert.Equal(4000, User.Currencies.Coins);
		Assert.Contains("\"UnitNum\":2", LastRequest("/chatSendNGet.php")["msg"].ToString());
	}

	[Theory]
	[InlineData(500, 5000, "Main unit needs to be at max level to evolve!")]
	[InlineData(1000000, 900, "You have insufficient coins!")]
	public void EvolveNeedsMaxLevelAndTheCoins(int exp, int coins, string message)
	{
		// Exp 500 is short of max level; exp 1000000 with 900 coins fails on the coins instead.
		BootWith(u => { u["Units"][0]["Exp"] = exp; u["Currencies"]["Coins"] = coins; AddUnit(u, Material, 5, 0); });
		SelectMaterialForBase();
		Tap(EvolvePanel.Instance, "EvolveBtn");

		Assert.Equal(message, DialogPanel.Instance.DialogBoxText.text);
		Assert.Equal(0, Count("/unitsEvolve.php"));
	}

	[Fact]
	public void TheEvolvedFormShowsTheBaseUnitsRecoveryBlessing()
	{
		// Unit 2 (owned before, so its stats show) has REC 70 at level 1; the base's REC blessing of 3 counts once (RecBlessMult 1).
		BootWith(u => { u["Units"][0]["RecBless"] = 3; ((JArray)u["Records"]["ServerUpdated"]["UnitsOwnedBefore"]).Add(2); });
		OpenUnits("EvolveBtn");
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Base);

		Assert.Equal("73", Field<TMPro.TextMeshPro>(Field<UnitStatsPane>(EvolvePanel.Instance, "_evolveUnitStats"), "RecTextMesh").text);
	}
}
