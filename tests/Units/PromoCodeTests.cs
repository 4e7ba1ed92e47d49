/*
 * Checks the promo code panel reached from the social panel: an accepted code is sent, rewards and
 * leads to a reload of PreLoadScene, and an invalid one leaves the gems and the scene as they
 * were.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PromoCodeTests : UnitsGameTest
{
	// SocialPanel's promo code button; the code is typed in its field.
	void SubmitCode(string code)
	{
		Tap(MainMenuBtmBar.Instance, "FriendsBtn");
		Run(1f);
		Tap(SocialPanel.Instance, "_promoCodeBtn");
		Run(1f);
		Press("_input");
		Type(code);
		Tap(PromoCodePanel.Instance, "_submitBtn");
	}

	[Fact]
	public void AnAcceptedCodeGivesItsRewardAndReloads()
	{
		BootToMainMenu();
		SubmitCode("FRIEND5");
		// The RESTORE dialog is the one whose Ok reloads the game.
		RunUntil(() => DialogPanel.Instance.IsShowing && DialogPanel.Instance.Title.text == "RESTORE");

		Assert.Equal("FRIEND5", LastRequest("/accountClaimReferral.php")["code"].ToString());
		Assert.Equal("Code accepted: 5 gems.", DialogPanel.Instance.DialogBoxText.text);
		Assert.True(User.ReferralClaimed);
		TapDialogOk();
		RunUntil(() => Application.loadedLevelName == "PreLoadScene");
	}

	[Theory]
	[InlineData("A!!", 0)]
	[InlineData("NOSUCHCODE", 1)]
	public void AnInvalidCodeIsRefused(string code, int requests)
	{
		BootToMainMenu();
		Server.SetAnswer("accountClaimReferral", "error: invalid code", plain: true);
		// A!! is refused before any request; NOSUCHCODE reaches the server, whose error gives the
		// same message.
		SubmitCode(code);
		RunUntil(() => DialogPanel.Instance.IsShowing);

		Assert.Equal("Not a valid Id.", DialogPanel.Instance.DialogBoxText.text);
		Assert.Equal(requests, Count("/accountClaimReferral.php"));
		Assert.Equal(100, User.Currencies.Gems);
		Assert.Equal("MainMenuScene", Application.loadedLevelName);
	}
}
