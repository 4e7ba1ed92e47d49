/*
 * Checks buying the package on sale from the main menu, with the purchase failing or, once
 * Unibiller is told to succeed, completing.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class IAPTests : UnitsGameTest
{
	// The top bar's package strip: the package on sale opens ShopPackagePanel, whose button starts the purchase.
	void BuyThePackageOnSale()
	{
		// The encrypted MongoId in PlayerPrefs lets PreLoadScene load this user; the scene is then
		// started by hand and confirmed.
		PlayerPrefs.SetString("MongoId", SolvaraAES.Instance.Encrypt(MongoId));
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");
		Run(2f);
		Press("_instantiatedScrollItems0");
		Run(1f);
		Assert.Equal("Starter pack", ShopPackagePanel.Instance.GetComponentsInChildren<TMPro.TextMeshPro>().First(t => t.name == "_titleTextMesh").text);
		Tap(ShopPackagePanel.Instance, "_buyBtn");
	}

	[Fact]
	public void AnUnpaidPurchaseChangesNoCurrency()
	{
		BuyThePackageOnSale();

		Assert.Equal("Purchase Failed", DialogPanel.Instance.Title.text);
		Assert.True(ShopPackagePanel.Instance.IsShowing);
		var c = User.Currencies;
		// Coins, gems, orbs, valor points and box space stay at their boot values.
		Assert.Equal(new[] { 5000, 100, 200, 100, 50 }, new[] { c.Coins, c.Gems, c.Orbs, c.ValorPoints, c.BoxSpace });
	}

	[Fact]
	public void APaidPurchaseClosesThePackage()
	{
		// Must come before the buy, as it applies to the next purchase.
		Unibiller.SucceedNextPurchaseForTest();
		BuyThePackageOnSale();

		Assert.Equal("Purchase Complete", DialogPanel.Instance.Title.text);
		Assert.False(ShopPackagePanel.Instance.IsShowing);
	}
}
