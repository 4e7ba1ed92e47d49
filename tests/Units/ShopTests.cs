/*
 * Checks the shop's buys: coin and valor items, box space, arena tickets and stamina, each paid in
 * gems or valor points after a confirm dialog. Each test boots first; OpenShopList opens the shop,
 * taps a list and returns its first item. Most tests then tap Ok on the confirm and wait for the
 * reward panel or a dialog before checking the currencies. The failing cases check that no request
 * is sent without the currency, and that an error answer changes nothing.
 */
using System.Linq;
using Xunit;

public class ShopTests : UnitsGameTest
{
	// The bottom bar's shop.
	void OpenShop()
	{
		Tap(MainMenuBtmBar.Instance, "ShopBtn");
		Run(1f);
	}

	// One of the shop's lists: its first item.
	ShopPanelScrollItem OpenShopList(string listBtn)
	{
		OpenShop();
		Tap(ShopPanel.Instance, listBtn);
		// The first item is the one the tests buy, coins1 or valor1.
		return ShopPanel.Instance.GetComponentsInChildren<ShopPanelScrollItem>().First();
	}

	[Fact]
	public void BuyingACoinItemSpendsGemsForCoins()
	{
		BootToMainMenu();
		var item = OpenShopList("_coinsBtn");
		Assert.Equal("Pouch of coins", item.TitleTextMesh.text);
		Assert.Equal("10", item.PriceTextMesh.text);
		item.BuyBtn.SimulateClick();
		Assert.Equal("Buy Pouch of coins for 10 gems?", DialogPanel.Instance.DialogBoxText.text);
		TapDialogOk();
		RunUntil(() => RewardCollectionPanel.Reference != null && RewardCollectionPanel.Instance.IsShowing);

		Assert.Equal("coins1", LastRequest("/shopBuyCoinItem.php")["itemId"].ToString());
		// 1000 coins for 10 gems: coins go from 5000 to 6000 and gems from 100 to 90.
		Assert.Equal(6000, User.Currencies.Coins);
		Assert.Equal(90, User.Currencies.Gems);
		Assert.Equal("1000", RewardCollectionPanel.Instance.Icons[0].QtyTextMesh.text);
	}

	[Fact]
	public void BuyingAValorItemSpendsValorPoints()
	{
		BootToMainMenu();
		var item = OpenShopList("_valorBtn");
		Assert.Equal("Gem bundle", item.TitleTextMesh.text);
		item.BuyBtn.SimulateClick();
		TapDialogOk();
		RunUntil(() => RewardCollectionPanel.Reference != null && RewardCollectionPanel.Instance.IsShowing);

		Assert.Equal("valor1", LastRequest("/shopBuyValorItem.php")["itemId"].ToString());
		// Valor points go from 100 to 50 and gems from 100 to 105, and the shop's valor label
		// follows.
		Assert.Equal(50, User.Currencies.ValorPoints);
		Assert.Equal(105, User.Currencies.Gems);
		Assert.Equal("50", ShopPanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().First(t => t.name == "_valorPointsTextMesh").text);
	}

	[Fact]
	public void ShopBuysNeedTheCurrency()
	{
		// 5 gems is below the coin item's 10, and 10 valor points is below the 50 the valor item
		// takes in the previous test.
		BootWith(u => { u["Currencies"]["Gems"] = 5; u["Currencies"]["ValorPoints"] = 10; });
		OpenShopList("_valorBtn").BuyBtn.SimulateClick();
		Assert.Equal("Not enough valor points...\nEarn more in the Arena!", DialogPanel.Instance.DialogBoxText.text);
		TapDialogOk();

		Tap(ShopPanel.Instance, "_backBtn");
		Tap(ShopPanel.Instance, "_coinsBtn");
		ShopPanel.Instance.GetComponentsInChildren<ShopPanelScrollItem>().First().BuyBtn.SimulateClick();
		Assert.Equal("Not enough gems...\nDo you wish to purchase some?", DialogPanel.Instance.DialogBoxText.text);
		// Ok on this dialog opens the gems list, titled GEMS, instead of buying.
		TapDialogOk();

		Assert.Equal("GEMS", ShopPanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().First(t => t.name == "_titleTextMesh").text);
		Assert.Equal(0, Count("/shopBuyValorItem.php") + Count("/shopBuyCoinItem.php"));
	}

	[Fact]
	public void AnErrorAnswerLeavesTheCurrenciesAlone()
	{
		BootToMainMenu();
		Server.SetAnswer("shopBuyCoinItem", "error: sold out", plain: true);
		OpenShopList("_coinsBtn").BuyBtn.SimulateClick();
		TapDialogOk();
		RunUntil(() => Count("/shopBuyCoinItem.php") > 0);
		Run(2f);

		Assert.Equal(5000, User.Currencies.Coins);
		Assert.Equal(100, User.Currencies.Gems);
		// The reward panel was either never made or is not showing.
		Assert.False(RewardCollectionPanel.Reference != null && RewardCollectionPanel.Instance.IsShowing);
	}

	[Fact]
	public void BoxSpaceIsExpandedForGems()
	{
		BootToMainMenu();
		OpenShop();
		Tap(ShopPanel.Instance, "_boxSpaceBtn");
		TapDialogOk();
		RunUntil(() => Count("/shopBoxSpace.php") > 0 && DialogPanel.Instance.IsShowing);

		// Box space goes from 50 to 55 for 10 gems (100 to 90).
		Assert.Equal(55, User.Currencies.BoxSpace);
		Assert.Equal(90, User.Currencies.Gems);
		Assert.Equal("You can now keep up to 55 units!", DialogPanel.Instance.DialogBoxText.text);
	}

	[Fact]
	public void ArenaTicketsAreRestoredForGems()
	{
		BootWith(u => u["Currencies"]["ArenaTickets"] = 0);
		// BattlersTab's refresh with no tickets left asks the shop.
		ShopPanel.Instance.HandleBuyArenaTixOnClick();
		TapDialogOk();
		RunUntil(() => Count("/shopRestoreArenaTickets.php") > 0 && DialogPanel.Instance.IsShowing);

		// Tickets go from 0 to 5 and gems from 100 to 90.
		Assert.Equal(5, User.Currencies.ArenaTickets);
		Assert.Equal(90, User.Currencies.Gems);
		Assert.Equal("Tickets Refilled!", DialogPanel.Instance.Title.text);
	}

	[Fact]
	public void StartingAStageWithoutStaminaOffersARestore()
	{
		BootWith(u => { u["Currencies"]["Stamina"] = 0; u["Currencies"]["LastStamRegen"] = 1700000000; });
		// The map's chapter node, the stage's Start and no helper: the stage's PreBattlePanel.
		Press("CalendarPanel/_backBtn");
		OpenChapterFromMap(1);
		Press("_startSPBtn");
		Press("_skipBtn");
		RunUntil(() => PreBattlePanel.Instance.IsShowing);
		Tap(PreBattlePanel.Instance, "_startBtn");
		Assert.Equal("You do not have enough stamina. Use 10 gem to restore stamina?", DialogPanel.Instance.DialogBoxText.text);
		TapDialogOk();
		RunUntil(() => Count("/shopRestoreStam.php") > 0 && DialogPanel.Instance.IsShowing);

		// Stamina goes from 0 to 50 for the 10 gems the dialog names, and the stage is not
		// started.
		Assert.Equal(50, User.Currencies.Stamina);
		Assert.Equal(90, User.Currencies.Gems);
		Assert.Equal("Stamina Refilled!", DialogPanel.Instance.Title.text);
		Assert.Equal(0, Count("/stageStartSinglePlayer.php"));
	}
}
