/*
 * Checks the missions panel's three tabs: a complete mission's Claim sends the claim for its tab,
 * while an ongoing, ad or refused mission grants nothing. Mission builds a mission as the user
 * data holds it, with a 500 coin reward and Claimed false. ChangeAnswer puts such missions into
 * the dataUser answer before OpenMissions boots and opens the tab, so the panel's first row is the
 * mission under test.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

public class MissionTests : SocialTest
{
	static JObject Mission(int id, string type, int target) => JObject.Parse("{\"_id\": " + id + ", \"SortPriority\": 3, \"Title\": \"M" + id
		+ "\", \"Type\": \"" + type + "\", \"TargetValue\": " + target + ", \"MissionParams\": [0], \"Reward\": {\"Type\": \"Coin\", \"Qty\": 500}, \"Claimed\": false}");

	// The main menu's missions button, then a tab.
	MissionPanelScrollItem[] OpenMissions(string tab)
	{
		BootAndCloseCalendar();
		Press("_missionBtn");
		Press(tab);
		Run(1f);
		return Rows<MissionPanelScrollItem>(MissionPanel.Instance);
	}

	// A complete mission's Claim button sends the claim of its tab and grants the reward the server gives.
	[Theory]
	[InlineData("_btnDailyMission", "/missionClaimDaily.php", "missionIds", 1, "Coin x 500")]
	[InlineData("_btnLifetimeMission", "/achievementClaim.php", "achieveIds", 101, "Gem x 5")]
	[InlineData("_btnEventMission", "/missionClaimEvent.php", "missionIds", 201, "Coin x 500")]
	public void ClaimingACompleteMissionGrantsItsReward(string tab, string endpoint, string ids, int id, string reward)
	{
		// Every case gets one event mission, 201, so the event tab has a row; the daily and
		// lifetime tabs show the default user's first missions, 1 and 101.
		ChangeAnswer("dataUser", user => user["EventMissions"] = new JArray(Mission(201, "ClearAnyAdventureStage", 3)));
		var mission = OpenMissions(tab)[0];
		Assert.Equal(id, mission.AttachedMission.Id);
		Assert.Equal("Claim", mission.CollectBtnTextmesh.text);

		mission.CollectBtn.SimulateClick();
		RunUntil(() => Count(endpoint) == 1);
		Run(1f);
		// Each tab sends its own endpoint and id field (achieveIds for lifetime), holding only the
		// clicked mission's id.
		Assert.Equal(new[] { id }, LastRequest(endpoint)[ids].ToObject<int[]>());
		Assert.True(User.DailyMissions.Concat(User.LifetimeMissions).Concat(User.EventMissions).First(m => m.Id == id).Claimed);
		Assert.Equal(reward, RewardText);
		// A coin reward takes the coins from 5000 to 5500; the lifetime mission's gem reward
		// leaves them at 5000.
		Assert.Equal(reward.StartsWith("Coin") ? 5500 : 5000, User.Currencies.Coins);
	}

	// An ongoing mission claims nothing; a "watch an ad" mission finds no ad here and grants nothing.
	[Theory]
	[InlineData("UseStamina", "Ongoing", null)]
	[InlineData("ViewAd", "Play", "There are no ads available at the moment.\nPlease try again later!")]
	public void IncompleteMissionIsNotClaimed(string type, string button, string dialog)
	{
		// The daily list is replaced by one mission, 7, with target 1, so nothing else on that tab
		// can be claimed.
		ChangeAnswer("dataUser", user => user["DailyMissions"] = new JArray(Mission(7, type, 1)));
		var mission = OpenMissions("_btnDailyMission")[0];
		Assert.Equal(button, mission.CollectBtnTextmesh.text);

		mission.CollectBtn.SimulateClick();
		Run(2f);
		// Neither button sends a claim: an ongoing mission shows Ongoing, and a ViewAd mission
		// shows Play and tries an ad instead.
		Assert.Equal(0, Count("/missionClaimDaily.php"));
		Assert.False(mission.AttachedMission.Claimed);
		Assert.Equal(5000, User.Currencies.Coins);
		if (dialog != null)
			Assert.Equal(dialog, DialogText);
	}

	[Fact]
	public void RefusedClaimGrantsNothingAndOffersARetry()
	{
		// With the server refusing, the dialog shown is the connection message, mission 1 stays
		// unclaimed and the coins stay at 5000.
		Server.SetAnswer("missionClaimDaily", "error:not complete", true);
		OpenMissions("_btnDailyMission")[0].CollectBtn.SimulateClick();
		RunUntil(() => Count("/missionClaimDaily.php") == 1);
		Run(1f);

		Assert.False(User.DailyMissions.First(m => m.Id == 1).Claimed);
		Assert.Equal(5000, User.Currencies.Coins);
		Assert.Equal("Unable to reach the server. Please check your connection and try again.", DialogText);
	}
}
