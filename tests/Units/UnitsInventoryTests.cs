/*
 * Tests for selling units, choosing the leader and summoning from shards, run through UnitsPanel's
 * buttons and the inventory grid. Successful flows wait for a request or a panel, then check the
 * request body and the changed User. Refusals run for a fixed time, then check the dialog text and
 * that the request count is still zero.
 */
using System.Linq;
using Xunit;

public class UnitsInventoryTests : UnitsGameTest
{
	const string Spare = "5f0a000000000000000000a4";

	[Fact]
	public void SellingASpareUnitGetsItsCoins()
	{
		BootWith(u => AddUnit(u, Spare, 5, 0));
		OpenUnits("SellBtn");

		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Spare);
		Press("_sellBtn");
		// The confirm dialog must show the price before OK sends the sale.
		Assert.Equal("Sell the selected units for 100 coins?", DialogPanel.Instance.DialogBoxText.text);
		TapDialogOk();
		// Reference is checked first, so Instance is read only once the panel exists.
		RunUntil(() => RewardCollectionPanel.Reference != null && RewardCollectionPanel.Instance.IsShowing);

		Assert.Equal(new[] { Spare }, LastRequest("/unitsSell.php")["unitIds"].ToObject<string[]>());
		// 5100 is the coins reported before the sale plus the 100 sold.
		Assert.Equal(5100, User.Currencies.Coins);
		Assert.DoesNotContain(User.Units, u => u.MongoId == Spare);
		Assert.Equal("100", RewardCollectionPanel.Instance.Icons[0].QtyTextMesh.text);
	}

	[Fact]
	public void SellRefusesTeamUnitsAndAnEmptySelection()
	{
		BootToMainMenu();
		OpenUnits("SellBtn");

		// Tapping this unit leaves nothing selected, so the sale is refused as empty.
		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, "5f0a000000000000000000a2");
		Press("_sellBtn");
		Run(1f);

		Assert.Equal("No units selected", DialogPanel.Instance.DialogBoxText.text);
		Assert.Equal(0, Count("/unitsSell.php"));
	}

	[Fact]
	public void SellRefusesTheLeaderUnit()
	{
		// A copy of the unit just added becomes the leader, so the Spare is the leader.
		BootWith(u => { AddUnit(u, Spare, 5, 0); u["LeaderUnit"] = u["Units"].Last.DeepClone(); });
		OpenUnits("SellBtn");

		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, Spare);
		Press("_sellBtn");
		Run(1f);

		Assert.Equal("Leader unit cannot be sold!", DialogPanel.Instance.DialogBoxText.text);
		Assert.Equal(0, Count("/unitsSell.php"));
	}

	[Fact]
	public void ChoosingALeaderSendsItToTheServer()
	{
		BootToMainMenu();
		Press("LeaderUnitBtn");
		// The leader button opens a dialog that must be confirmed before the grid takes a tap.
		TapDialogOk();

		TapUnit(UnitsInventoryPanel.Instance.UnitSelectionGrid, "5f0a000000000000000000a2");
		RunUntil(() => Count("/unitsSetLeader.php") > 0);
		// Extra time lets the inventory panel close after the request.
		Run(1f);

		Assert.Equal("5f0a000000000000000000a2", LastRequest("/unitsSetLeader.php")["unitId"].ToString());
		Assert.Equal("5f0a000000000000000000a2", User.LeaderUnit.MongoId);
		Assert.False(UnitsInventoryPanel.Instance.IsShowing);
	}

	[Fact]
	public void HundredShardsSummonTheirUnit()
	{
		// 120 shards of unit number 5; the test expects 0 left after the summon.
		BootWith(u => u["Shards"] = new Newtonsoft.Json.Linq.JObject { ["5"] = 120 });
		OpenUnits("ShardBtn");

		Icons(UnitsInventoryPanel.Instance.UnitSelectionGrid)[0].UIItem.SimulateClick();
		TapDialogOk();
		RunUntil(() => SummonAnimationPanel.Reference != null && SummonAnimationPanel.Instance.IsShowing);

		Assert.Equal(5, (int)LastRequest("/shardSummon.php")["unitNum"]);
		Assert.Contains(User.Units, u => u.MongoId == "5f0a000000000000000000e3");
		Assert.Equal(0, User.Shards["5"]);
	}

	[Fact]
	public void FewerThanHundredShardsCannotSummon()
	{
		BootToMainMenu();
		OpenUnits("ShardBtn");

		// The lower text shows the shard count the stock data gives, 2 here.
		Assert.Equal("2", Icons(UnitsInventoryPanel.Instance.UnitSelectionGrid)[0].LowerTextMesh.text);
		Icons(UnitsInventoryPanel.Instance.UnitSelectionGrid)[0].UIItem.SimulateClick();
		Run(1f);

		Assert.Equal("Insufficient Shards", DialogPanel.Instance.Title.text);
		Assert.Equal(0, Count("/shardSummon.php"));
	}
}
