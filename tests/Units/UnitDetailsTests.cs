/*
 * Checks the name, number, skill rows and description text that the details panel shows for one
 * unit.
 */
using System.Linq;
using Xunit;

public class UnitDetailsTests : UnitsGameTest
{
	[Fact]
	public void AUnitsDetailsShowItsSkills()
	{
		BootToMainMenu();
		OpenUnits("ViewInventoryBtn");
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, "5f0a000000000000000000a1");

		// Several text objects share a name, so a lookup keeps every text under that name in child
		// order.
		var texts = UnitDescriptionPanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().ToLookup(t => t.name, t => t.text);
		Assert.Equal("Emberling", texts["_nameTextMesh"].Single());
		Assert.Equal("NO. 1", texts["_unitNumTextMesh"].Single());
		Assert.Equal(new[] { "ACTIVE SKILL", "SUPPORT SKILL", "PASSIVE SKILL" }, texts["_skillTypeTextMesh"]);
		Assert.Equal(new[] { "BoostSS", "JabFS", "ToughPS" }, texts["_skillNameTextMesh"]);
		// Only the first description is checked, and only for its cooldown suffix.
		Assert.EndsWith("(CD: 1)", texts["_descriptionTextMesh"].First());
	}
}
