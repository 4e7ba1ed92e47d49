using UnityEngine;
using Xunit;

public class CalendarTests : SocialTest
{
	static CalendarRecords Records => User.CalendarRecords;

	// The main menu's popups show the login calendar, which claims the day's reward once per server day.
	[Fact]
	public void CalendarClaimsTheDayOnceADay()
	{
		BootToMainMenu();
		RunUntil(() => Records.NumOfCalendarCollectionThisMonth == 1);
		Run(2f);
		var claim = LastRequest("/calendarClaim.php");
		Assert.Equal("0-0", claim["calendarId"].ToString());
		Assert.Equal(2023, (int)claim["year"]);
		Assert.Equal(11, (int)claim["month"]);
		Assert.Equal(1700000000 / 86400, Records.LastCalendarCollectionTimestamp / 86400);
		Assert.Equal("Days logged in: <#4dfe77><size=68>1</size></color> Day(s)", Child<TMPro.TextMeshPro>(CalendarPanel.Instance, "_daysLoggedInTextMesh").text);
		Assert.True(Count("/mailGet.php") > 0);

		// Back in the main menu the same day (e.g. after a battle): no calendar, no second claim.
		Shown.BackBtn.SimulateClick();
		RunUntil(() => Shown == null);
		Application.LoadLevel("MainMenuScene");
		Run(5f);
		Assert.False(Shown is CalendarPanel);
		CalendarPanel.Instance.AnimateIn(0f);
		Run(2f);
		Assert.Equal(1, Count("/calendarClaim.php"));
	}

	// A month's 28 rewards are all taken: nothing more is claimed, until a new month starts the count again.
	[Theory]
	[InlineData(1699913600, 0)]
	[InlineData(1698000000, 1)]
	public void FullMonthClaimsNothingUntilTheNextMonth(int lastClaim, int claims)
	{
		ChangeAnswer("dataUser", user => {
			user["CalendarRecords"]["LastCalendarCollectionTimestamp"] = lastClaim;
			user["CalendarRecords"]["NumOfCalendarCollectionThisMonth"] = 28;
		});
		BootToMainMenu();
		Run(5f);

		Assert.Equal(claims, Count("/calendarClaim.php"));
		Assert.Equal(claims == 0 ? 28 : 1, Records.NumOfCalendarCollectionThisMonth);
		Assert.Equal(claims == 1, Shown is CalendarPanel);
	}

	// No calendar for this month: the calendar closes at once, and the menu's popups go on.
	[Fact]
	public void NoCalendarThisMonthShowsAndClaimsNothing()
	{
		ChangeAnswer("dataUser", user => user["CalendarRecords"]["CalendarRewards"] = new Newtonsoft.Json.Linq.JArray());
		bool popupsDone = false;
		MainMenuManager.ACTION_ON_LOADSCENE = () => popupsDone = true;
		BootToMainMenu();
		Run(5f);

		Assert.False(Shown is CalendarPanel);
		Assert.Equal(0, Count("/calendarClaim.php"));
		Assert.True(popupsDone);
	}

	[Fact]
	public void RefusedClaimRecordsNothing()
	{
		Server.SetAnswer("calendarClaim", "error:already claimed", true);
		BootToMainMenu();
		RunUntil(() => Count("/calendarClaim.php") == 1);
		Run(2f);

		Assert.Equal(0, Records.NumOfCalendarCollectionThisMonth);
		Assert.Equal(0, Records.LastCalendarCollectionTimestamp);
		Assert.Equal(0, Count("/mailGet.php"));
	}
}
