/*
 * These tests cover the adventure panel's chapter and stage lists: opening a chapter from the map,
 * the texts on the stage rows, what a row's start button does, how back steps out, and how an
 * expired timed event is reopened for gems. The server answers are edited before the boot, because
 * the menu reads them while it boots. Private row fields are read by reflection through Field, and
 * the server's recorded requests show what the panel sent.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class AdventurePanelTests : MenuTest
{
	/// <summary>
	/// The rows the stage quick scroll has created, cast to their row type so that their private
	/// text fields and buttons can be reached.
	/// </summary>
	static AdventurePanelStageScrollItem[] StageItems() =>
		AdventurePanel.Instance.StageQuickScroll.ScrollListItemInstances.Cast<AdventurePanelStageScrollItem>().ToArray();

	[Fact]
	public void StageListShowsTheChaptersStagesAndStartOpensTheHelperChoice()
	{
		BootToMainMenu();
		CloseBootPopups();
		OpenChapterFromMap(1);

		var items = StageItems();
		Assert.Equal(AdventurePanel.SelectionStateEnum.Stage, AdventurePanel.Instance.SelectionState);
		// The fourth row is asserted hidden below, so only the first three level texts are
		// compared. The second row is stage 1-2, which the start below selects as "1-1-2".
		Assert.Equal(new[] { "Stage 1-1", "Stage 1-2", "Stage 1-3" }, items.Take(3).Select(i => Field<TMPro.TextMeshPro>(i, "_levelText").text));
		Assert.Equal("Deep Woods", Field<TMPro.TextMeshPro>(items[1], "_title").text);
		Assert.Equal("3", Field<TMPro.TextMeshPro>(items[1], "_staminaTextMesh").text);
		Assert.True(Field<GameObject>(items[1], "_stageClearedGO").activeSelf);
		Assert.False(items[3].gameObject.activeSelf);

		// A start from the second row selects its stage and moves PreBattlePanel to team choice.
		// The friend list opens in its battle mode so a helper can be picked.
		items[1].StartSPBtn.SimulateClick();
		Run(1f);
		Assert.Equal("1-1-2", AdventurePanel.Instance.SelectedStage.Id);
		Assert.Equal(PreBattlePanel.State.SelectingSPTeam, PreBattlePanel.Instance.PanelState);
		Assert.Equal("1-1-2", PreBattlePanel.Instance.StageData.Id);
		Assert.True(FriendListPanel.Instance.IsShowing);
		Assert.Equal(FriendListPanel.DisplayTypeEnum.SelectFriendForBattle, FriendListPanel.Instance.Mode);
	}

	// A chapter with a quarter off the stamina: the rows show three quarters of the cost, as their "75% STAMINA" says.
	[Fact]
	public void StaminaDiscountLowersTheCostShown()
	{
		// The discount is the fraction taken off the cost: 0.25 leaves 75%. The row that costs 3
		// without the discount (first test) costs 2.25 with it and shows "2".
		ChangeAnswer("dataWorlds", worlds => worlds["Worlds"].Single(w => (int)w["_id"] == 1)["Chapters"][0]["StaminaDiscount"] = 0.25);
		BootToMainMenu();
		CloseBootPopups();
		OpenChapterFromMap(1);

		var item = StageItems()[1];
		Assert.Equal("75% STAMINA", Field<TMPro.TextMeshPro>(item, "_bonusTestMesh").text);
		Assert.Equal("2", Field<TMPro.TextMeshPro>(item, "_staminaTextMesh").text);
	}

	[Fact]
	public void AFullUnitBoxStopsTheStart()
	{
		var user = Data("dataUser");
		// With room for 2 and 3 units held, the box counts as full, so the start stops at the
		// dialog and selects no stage.
		user["Currencies"]["BoxSpace"] = 2; // 3 units
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();
		CloseBootPopups();
		OpenChapterFromMap(1);

		StageItems()[0].StartSPBtn.SimulateClick();
		Run(1f);
		Assert.Equal("Inventory full", DialogPanel.Instance.Title.text);
		Assert.Null(AdventurePanel.Instance.SelectedStage);
		Assert.False(FriendListPanel.Instance.IsShowing);
	}

	// Back from the stages: an event's stages go back to the events' chapters; a map chapter's stages close the panel.
	[Fact]
	public void BackFromTheStagesGoesBackToTheChaptersOrTheMap()
	{
		BootToMainMenu();
		CloseBootPopups();
		Press("EventsNode");
		RunUntil(() => AdventurePanel.Instance.IsShowing);
		((AdventurePanelChapterScrollItem)AdventurePanel.Instance.ChapterQuickScroll.ScrollListItemInstances[0]).Btn.SimulateClick();
		Run(1f);
		Assert.Equal(AdventurePanel.SelectionStateEnum.Stage, AdventurePanel.Instance.SelectionState);
		// The first back goes from the event's stages to its chapter list and the panel stays
		// open. The second back closes the panel.
		Press("AdventurePanel/_backBtn");
		Run(1f);
		Assert.True(AdventurePanel.Instance.IsShowing);
		Assert.Equal(AdventurePanel.SelectionStateEnum.Chapter, AdventurePanel.Instance.SelectionState);
		Press("AdventurePanel/_backBtn");
		RunUntil(() => Shown == null);

		OpenChapterFromMap(1);
		Press("AdventurePanel/_backBtn");
		// The short limit means a map chapter's single back must close the panel within three game
		// seconds.
		RunUntil(() => Shown == null, 3f);
	}

	// The events' daily chapter, whose 30 minutes are over, tapped in the events list: it offers a reopening for gems.
	void TapTimedOutEvent(int resetCost)
	{
		// World 0's first chapter becomes a daily chapter that is open for 1800 seconds (30
		// minutes) and can be reopened for resetCost gems.
		ChangeAnswer("dataWorlds", worlds =>
		{
			var chapter = worlds["Worlds"].Single(w => (int)w["_id"] == 0)["Chapters"][0]; // the event world's chapter, made daily
			chapter["CycleType"] = "Daily";
			chapter["DeactivateTimeOffset"] = 86400;
			chapter["LimitedDuration"] = 1800;
			chapter["LimitedDurationResetCost"] = resetCost;
		});
		var user = Data("dataUser");
		// The key names world 0, chapter 1, the same pair the reset request sends.
		user["LimitedDurationChapterStartTime"] = new JObject { ["0-1"] = 1699990000 }; // started today, 30 min are over
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();
		CloseBootPopups();
		Press("EventsNode");
		RunUntil(() => AdventurePanel.Instance.IsShowing);

		var item = (AdventurePanelChapterScrollItem)AdventurePanel.Instance.ChapterQuickScroll.ScrollListItemInstances[0];
		Assert.Equal("EVENTS", Field<TMPro.TextMeshPro>(AdventurePanel.Instance, "_titleTextMesh").text);
		Assert.Equal("Time Over!", Field<TMPro.TextMeshPro>(item, "_endingTimeTextMesh").text);
		item.Btn.SimulateClick();
		Run(1f);
		Assert.StartsWith("This stage is closed. Would you like to unlock it for 30 mins", DialogPanel.Instance.DialogBoxText.text);
		// The offer is accepted here; each caller checks whether the reset went out.
		DialogPanel.Instance.OkBtn.SimulateClick();
	}

	[Fact]
	public void ATimedEventThatRanOutIsReopenedForGems()
	{
		// 10 gems is within what the user holds: the user has 100 before and 90 after. The
		// reopening also clears the chapter's start time.
		TapTimedOutEvent(10);
		RunUntil(() => DialogPanel.Instance.IsShowing && DialogPanel.Instance.Title.text == "Duration reset!");
		var request = LastRequest("/resetChapterLimitedDuration.php");
		Assert.Equal(0, (int)request["worldId"]);
		Assert.Equal(1, (int)request["chapterId"]);
		Assert.Equal(90, PersistentDataController.Instance.User.Currencies.Gems);
		Assert.Empty(PersistentDataController.Instance.User.LimitedDurationChapterStartTime);
	}

	[Fact]
	public void AReopeningShortOfGemsOffersGems()
	{
		// 200 gems is more than the user holds, so the buy-gems offer comes up instead and no
		// reset request is sent.
		TapTimedOutEvent(200);
		RunUntil(() => DialogPanel.Instance.IsShowing && DialogText == "You do not have sufficent gems. Would you like to buy some?");
		Assert.Equal(0, Count("/resetChapterLimitedDuration.php"));
	}
}
