/*
 * Checks fusing a seed unit into a main unit: the exp and coin cost shown, the levelUp request and
 * the user after it, and the refusal without enough coins.
 */
using System.Linq;
using Xunit;

public class FusionTests : UnitsGameTest
{
	const string Main = "5f0a000000000000000000a1", Seed = "5f0a000000000000000000a5";

	void SelectSeedForMain()
	{
		OpenUnits("LevelUpBtn");
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Main);
		TapUnit(FusionPanel.Instance.UnitsGrid, Seed);
	}

	[Fact]
	public void FusingASeedLevelsTheMainUnit()
	{
		BootWith(u => AddUnit(u, Seed, 5, 0));
		SelectSeedForMain();
		// Texts are read before fusing, while the panel still shows the selection; Single also
		// checks that each name appears once.
		var texts = FusionPanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().ToLookup(t => t.name, t => t.text);
		Tap(FusionPanel.Instance, "_fuseBtn");
		TapDialogOk();
		RunUntil(() => FusionAnimationPanel.Reference != null && FusionAnimationPanel.Instance.IsShowing);

		Assert.Equal("100", texts["_gainedExpTextMesh"].Single());
		Assert.Equal("40", texts["_coinsRequiredTextMesh"].Single());
		var request = LastRequest("/unitsLevelUp.php");
		Assert.Equal(Main, request["unitId"].ToString());
		Assert.Equal(new[] { Seed }, request["seedIds"].ToObject<string[]>());
		Assert.Equal(700, User.Units.Single(u => u.MongoId == Main).Exp);
		Assert.Equal(4800, User.Currencies.Coins);
		Assert.DoesNotContain(User.Units, u => u.MongoId == Seed);
	}

	[Fact]
	public void FusionNeedsTheCoins()
	{
		// 30 coins is below the 40 the fusion shows as its cost, so no request is sent.
		BootWith(u => { AddUnit(u, Seed, 5, 0); u["Currencies"]["Coins"] = 30; });
		SelectSeedForMain();
		Tap(FusionPanel.Instance, "_fuseBtn");

		Assert.Equal("Not enough coins!", DialogPanel.Instance.DialogBoxText.text);
		Assert.Equal(0, Count("/unitsLevelUp.php"));
	}
}
