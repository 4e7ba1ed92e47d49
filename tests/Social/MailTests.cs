/*
 * Checks the mailbox: what a mail row shows, and what accepting one or all mails sends and grants.
 * OpenMail sets the first mailGet answer to the given mails, or leaves the default answer when
 * none are given, boots, waits for the pull and opens the panel. It then sets mailGet to an empty
 * mailbox with the same currencies, so any later pull brings no mail back.
 */
using Xunit;

public class MailTests : SocialTest
{
	const string Currencies = "\"Currencies\": {\"Coins\": 5000, \"Gems\": 100, \"Orbs\": 200, \"ValorPoints\": 100, \"Stamina\": 30, \"LastStamRegen\": 1700000000, \"ArenaTickets\": 5, \"LastArenaTicketsRefresh\": 1700000000, \"BoxSpace\": 50}";

	/// <summary>
	/// Builds one mail with a Reward of 10 of the given type; the tests pass 0 as the expiry for a
	/// mail without its own.
	/// </summary>
	static string Mail(string id, string reward, int expiry)
		=> "{\"_id\": \"" + id + "\", \"SortPriority\": 1, \"Title\": \"T" + id + "\", \"Body\": \"\", \"Timestamp\": 1699996400, \"ExpiryTime\": " + expiry + ", \"Reward\": {\"Type\": \"" + reward + "\", \"Qty\": 10}}";

	// The main menu's mail button; the mailbox was pulled again (mailGet) after the login calendar's claim.
	MailListScrollItem[] OpenMail(params string[] mails)
	{
		if (mails.Length > 0)
			Server.SetAnswer("mailGet", "{\"Mail\": [" + string.Join(",", mails) + "], " + Currencies + "}");
		BootAndCloseCalendar();
		RunUntil(() => Count("/mailGet.php") > 0);
		Run(1f);
		Press("_mailBtn");
		Run(1f);
		Server.SetAnswer("mailGet", "{\"Mail\": [], " + Currencies + "}");
		return Rows<MailListScrollItem>(MailPanel.Instance);
	}

	[Fact]
	public void AcceptingAMailGrantsItsReward()
	{
		var mail = OpenMail()[0];
		Assert.Equal("Welcome", mail.MailTitle.text);
		Assert.Equal("10", mail.QtyTextMesh.text);

		mail.ReceiveMailBtn.SimulateClick();
		// Gems go from 100 to 110, the mail's quantity of 10, and the same 10 is recorded as gems
		// from mail.
		RunUntil(() => User.Currencies.Gems == 110);
		Run(1f);
		Assert.Equal(new[] { "5f0a0000000000000000d001" }, LastRequest("/mailAccept.php")["mailIds"].ToObject<string[]>());
		Assert.Empty(User.Mail);
		Assert.Equal(10, User.Records.ServerUpdated.GemsFromMail);
		Assert.True(RewardCollectionPanel.Instance.IsShowing);
		Assert.Equal("Gem x 10", RewardText);
	}

	[Fact]
	public void FailedAcceptPutsTheMailBack()
	{
		Server.SetAnswer("mailAccept", "error:expired", true);
		OpenMail()[0].ReceiveMailBtn.SimulateClick();
		RunUntil(() => Count("/mailAccept.php") == 1);
		Run(1f);

		// The error answer puts the mail back, takes no gems and shows the retry dialog.
		Assert.Single(User.Mail);
		Assert.Equal(100, User.Currencies.Gems);
		Assert.Equal("Fail to claim one of the mails. Please try again.", DialogText);
	}

	// A mail lasts two weeks from its sending, or less when it has its own expiry.
	[Theory]
	[InlineData(1700608400, "Expires in 7 days")]
	[InlineData(1800000000, "Expires in 13 days")]
	[InlineData(0, "Expires in 13 days")]
	public void MailExpiresAtTheEarlierOfTwoWeeksAndItsExpiry(int expiry, string text)
	{
		// Two weeks after the mail's Timestamp of 1699996400 is 1701206000. An expiry of 0 counts
		// as none and 1800000000 lies past the two weeks, so both show the two-week 13 days, while
		// 1700608400 comes 598800 s (about 6.9 days) earlier and shows 7.
		Assert.Equal(text, OpenMail(Mail("a1", "Gem", expiry))[0].ExpiryTextMesh.text);
	}

	// Accept all leaves out stamina, unit and summon rewards.
	[Fact]
	public void AcceptAllLeavesOutStamina()
	{
		OpenMail(Mail("a1", "Gem", 0), Mail("a2", "Stamina", 0), Mail("a3", "Coin", 0));
		Press("_btnAcceptAll");
		RunUntil(() => Count("/mailAccept.php") == 1);

		// Only the gem and coin mails are sent, in the order a3 then a1 rather than the order
		// given; the stamina mail stays in the mailbox.
		Assert.Equal(new[] { "a3", "a1" }, LastRequest("/mailAccept.php")["mailIds"].ToObject<string[]>());
		Assert.Equal("a2", Assert.Single(User.Mail).MongoId);
	}
}
