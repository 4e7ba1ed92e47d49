/*
 * Checks summoning from the bottom bar's summon panel: a single gem summon, an orb multi-summon
 * whose count follows the orbs held, and the refusals for too few gems or too little box space. A
 * summon counts as done once SummonAnimationPanel shows; a refusal shows a dialog and sends
 * nothing.
 */
using System.Linq;
using Xunit;

public class SummonTests : UnitsGameTest
{
	void OpenSummon()
	{
		Tap(MainMenuBtmBar.Instance, "SummonBtn");
		Run(1f);
	}

	[Fact]
	public void AGemSummonAddsTheSummonedUnit()
	{
		BootToMainMenu();
		OpenSummon();
		Tap(SummonPanel.Instance, "_summon1Btn");
		RunUntil(() => SummonAnimationPanel.Reference != null && SummonAnimationPanel.Instance.IsShowing);

		// One summon sends count 1, and the summoned unit both shows in the animation and joins
		// the user's units.
		Assert.Equal(1, (int)LastRequest("/gachaGems.php")["count"]);
		Assert.Equal("5f0a000000000000000000e1", SummonAnimationPanel.Instance.SummonedUnits.Single().MongoId);
		Assert.Contains(User.Units, u => u.MongoId == "5f0a000000000000000000e1");
		Assert.Equal(50, User.Currencies.Gems);
		Assert.Equal(100, User.Records.ServerUpdated.GemsUsedToSummonUnits);
	}

	[Fact]
	public void AnOrbMultiSummonAsksForAsManyAsTheOrbsPay()
	{
		BootWith(u => u["Currencies"]["Orbs"] = 650);
		OpenSummon();
		// The right arrow switches the panel to the orb summon, whose multi-summon text is read
		// before tapping.
		SummonPanel.Instance.GetComponentsInChildren<tk2dUIItem>().First(i => i.name == "_rightBtn").SimulateClick();
		Run(1f);
		var text = SummonPanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().First(t => t.name == "_summonXTextMesh").text;
		Tap(SummonPanel.Instance, "_summonXBtn");
		RunUntil(() => SummonAnimationPanel.Reference != null && SummonAnimationPanel.Instance.IsShowing);

		Assert.Equal("Summon <#ff80d7>3</color> Battle Spheres!", text);
		// 650 orbs pay for 3 summons here, and the answer leaves 150.
		Assert.Equal(3, (int)LastRequest("/gachaOrbs.php")["count"]);
		Assert.Equal(150, User.Currencies.Orbs);
	}

	[Theory]
	[InlineData(10, 50, "Insufficient Gems")]
	[InlineData(100, 2, "Too many units")]
	public void ASummonNeedsGemsAndBoxSpace(int gems, int boxSpace, string title)
	{
		// 10 gems fails on gems; 100 gems with box space 2 fails on room for more units.
		BootWith(u => { u["Currencies"]["Gems"] = gems; u["Currencies"]["BoxSpace"] = boxSpace; });
		OpenSummon();
		Tap(SummonPanel.Instance, "_summon1Btn");

		Assert.Equal(title, DialogPanel.Instance.Title.text);
		Assert.Equal(0, Count("/gachaGems.php"));
	}
}
