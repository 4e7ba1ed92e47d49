/*
 * Tests of the arena panel opened from the map's hotkey. They cover the opponent list, starting a
 * fight (the request and the battle setup it produces), quitting as a loss, the level gate, a
 * defeated opponent's disabled button, the refusal when the week has expired, the rankings,
 * rewards and refresh tabs, and the hall of fame. Most tests boot with Level10Exp so the gate lets
 * them in. They read list rows by the private quick-scroll field's name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ArenaTests : PvpTest
{
	/// <summary>
	/// Boot writes this into the served user's Exp. With it the level-6 gate opens, while a plain
	/// Boot() is refused, as in TheArenaOpensFromLevelSix.
	/// </summary>
	const int Level10Exp = 3000;

	/// <summary>
	/// Fetches the named private tk2dUIQuickScrollableArea and casts its item instances to T; Cast
	/// throws if an item is of another type. Inactive items are returned too, which is why callers
	/// filter on activeSelf.
	/// </summary>
	static T[] Items<T>(Component tab, string quickScroll) where T : SolvaraMonoBehaviour =>
		Field<tk2dUIQuickScrollableArea>(tab, quickScroll).ScrollListItemInstances.Cast<T>().ToArray();

	// The arena hotkey of the map's side bar.
	void OpenArena()
	{
		Press("_arenasHotkey");
		RunUntil(() => ArenaPanel.Instance.IsShowing);
	}

	/// <summary>
	/// Being a property, this reads the list again on every access. It therefore returns the first
	/// row as it is now, for example after the arena reopens once the fight is over.
	/// </summary>
	static ArenaPanelBattlerScrollItem Rival => Items<ArenaPanelBattlerScrollItem>(ArenaPanel.Instance.BattlersTab, "_arenaOpponentsScrollableArea")[0];

	// Battlers tab -> PreBattlePanel (arena team) -> Start, until the server's answer lets the loading screen go on.
	void StartFight()
	{
		Boot(Level10Exp);
		OpenArena();
		Rival.BattleBtn.SimulateClick();
		Press("_startBtn");
		RunUntil(() => SceneTransitionTipsOverlay.Instance.AllowSceneChange);
	}

	// The fight the server starts is set up against the listed opponent's defense team.
	[Fact]
	public void AnOpponentOfTheListIsFoughtWithTheActiveTeam()
	{
		StartFight();

		// The row shows the opponent's name, level and wins, rating, coin and valor rewards, and
		// the button label, all from the served opponent list.
		Assert.Equal(("Rival", "Lv 5 / 3 Wins", "1000", "+100", "+5", "BATTLE!"), (Rival.NameTextMesh.text, Rival.LvlNWinsTextMesh.text,
			Rival.RatingTextMesh.text, Rival.CoinEarnTextMesh.text, Rival.ValorEarnTextMesh.text, Rival.BattleBtnTextmesh.text));
		Assert.Equal("1000", Field<TMPro.TextMeshPro>(ArenaPanel.Instance, "_ratingTextMesh").text);
		Assert.Equal(PreBattlePanel.State.SelectingArenaTeam, PreBattlePanel.Instance.PanelState);
		Assert.Equal("Rival", Field<TeamPanelScrollItem>(PreBattlePanel.Instance, "_opponentDetailScrollItem").TeamTitleTextMesh.text);
		var request = LastRequest("/stageStartArena.php");
		// The start request names the chosen opponent's id and sends the user's team, which holds
		// the unit with id ending a1.
		Assert.Equal("5f0a00000000000000000003", request["opponent"].ToString());
		Assert.Contains("5f0a000000000000000000a1", request["team"].ToString());
		var setup = CoreGameManager.Setup;
		// The game id and random seed come from the server's start answer, and the opponent's name
		// from the list.
		Assert.Equal((GameModeEnum.Arena, "5f0a0000000000000000c002", 4242, "Rival"), (setup.GameMode, setup.GameInstanceId, setup.RandomSeed, setup.OpponentName));
		// The opponent's team fills two of the four slots; u?.UnitNum gives null for each empty
		// slot.
		Assert.Equal(new int?[] { 2, 6, null, null }, setup.Team2StartingUnits.Select(u => u?.UnitNum));
		// All four opponent slots are assigned player index 1.
		Assert.Equal(new[] { 1, 1, 1, 1 }, setup.Team2UnitsPlayerIdx);
		Assert.Equal("5f0a000000000000000000a1", setup.Team1StartingUnits[0].MongoId);
	}

	// In the battle, the pause menu's Quit loses the match: the result goes to the server, whose rating change and
	// opponent list the arena shows when the main menu reopens it.
	[Fact]
	public void QuittingTheFightSubmitsALossAndReturnsToTheArena()
	{
		StartFight();
		TapToContinue("CoreGameScene");
		// Waits for turn 0 with input enabled, so the pause menu's buttons respond to the presses.
		RunUntil(() => CoreGameManager.Instance.TurnNumber == 0 && CoreGameInputController.Instance.EnableUserInput);
		Press("MenuBtn");
		Press("_quitBtn");
		Assert.Equal("You will lose the match if you quit. Are you sure?", DialogText);
		DialogPanel.Instance.OkBtn.SimulateClick();
		TapToContinue("MainMenuScene");
		RunUntil(() => ArenaPanel.Instance.IsShowing);

		var result = LastRequest("/stageCompleteArena.php");
		// wasMatchWon is sent as "0", which is the loss.
		Assert.Equal(("5f0a0000000000000000c002", "0"), (result["gameId"].ToString(), result["wasMatchWon"].ToString()));
		Assert.Equal("5f0a000000000000000000a1", result["usersTeam"][0]["_id"].ToString());
		// The new rating of 1015, up from 1000 before the fight, is the one the server's answer
		// carries. The panel's text shows the same value.
		Assert.Equal(1015, ArenaService.Instance.MyRating);
		Assert.Equal("1015", Field<TMPro.TextMeshPro>(ArenaPanel.Instance, "_ratingTextMesh").text);
		Assert.Equal("Rival", Rival.NameTextMesh.text);
	}

	[Fact]
	public void TheArenaOpensFromLevelSix()
	{
		Boot();
		Press("_arenasHotkey");
		Run(1f);
		Assert.Equal("You need to be level 6 before you can enter the Arena.", DialogText);
		Assert.False(ArenaPanel.Instance.IsShowing);
		// The gate refuses before any opponent list is requested.
		Assert.Equal(0, Count("/arenaOpponentsGetCurrent.php"));
	}

	// An opponent beaten this week keeps its battle button disabled: the user's tap on it opens no fight.
	[Fact]
	public void ADefeatedOpponentsBattleButtonTakesNoTap()
	{
		// Marks the only listed opponent as beaten in the served list.
		ChangeAnswer("arenaOpponentsGetCurrent", list => list["ArenaOpponents"]["5f0a00000000000000000003"]["Defeated"] = true);
		Boot(Level10Exp);
		OpenArena();
		float waited = 0f;
		// The press goes through Program.Do, polled by UnityHost.RunUntil with a limit of 100, and
		// waited is kept across polls. The asserts below show the tap opened nothing.
		UnityHost.RunUntil(() => Program.Do("--press", "BattleBtn", ref waited), 100);
		Run(1f);

		Assert.False(Rival.BattleBtn.enabled);
		Assert.False(PreBattlePanel.Instance.IsShowing);
	}

	// A new arena week on the server: the start is refused, the loading screen closes and the arena shows again.
	[Fact]
	public void AnExpiredArenaWeekCancelsTheStart()
	{
		// The start answer is replaced with a plain-text error.
		Server.SetAnswer("stageStartArena", "error:expired", plain: true);
		Boot(Level10Exp);
		OpenArena();
		Rival.BattleBtn.SimulateClick();
		Press("_startBtn");
		RunUntil(() => DialogPanel.Instance.IsShowing);

		Assert.Equal("A new arena week has started. Please reselect your opponent!", DialogText);
		Assert.False(SceneTransitionTipsOverlay.Instance.IsShowing);
		RunUntil(() => ArenaPanel.Instance.IsShowing);
		// Five more seconds pass and the main menu scene is still loaded, so no battle scene
		// followed the refused start.
		Run(5f);
		Assert.Equal("MainMenuScene", Application.loadedLevelName);
	}

	// Rankings tab (a ranked player's defense team on inspect), weekly rewards tab, and the battlers' refresh.
	[Fact]
	public void TheTabsShowTheServersRankingsRewardsAndANewOpponentList()
	{
		Boot(Level10Exp);
		OpenArena();

		Press("_rankingsBtn");
		// Waits for two ranking requests and for the spinner to close before reading the list.
		RunUntil(() => Count("/arenaRankingListGet.php") == 2 && !LoadSpinnerDialogPanel.Instance.IsShowing);
		var rankings = Field<RankingsTab>(ArenaPanel.Instance, "_rankingsTab");
		var ranked = Items<ArenaPanelRankingScrollItem>(rankings, "_arenaRankingScrollableArea");
		// Only active rows count, because the scroll area keeps inactive items among its
		// instances.
		Assert.Equal(new[] { "1 Champion", "10 Rival" }, ranked.Where(i => i.gameObject.activeSelf).Select(i => i.RankingTextMesh.text + " " + i.NameTextMesh.text));
		Assert.Equal(("12", "Lv 10 / 3 Wins"), (Field<TMPro.TextMeshPro>(rankings, "_rankCountTextMesh").text, Field<TMPro.TextMeshPro>(rankings, "_lvlNWinsTextMesh").text));
		ranked[0].InspectBtn.SimulateClick();
		RunUntil(() => ArenaRankedUserDetailPanel.Instance.IsShowing);
		Assert.Equal("5f0a00000000000000000006", LastRequest("/arenaDefenseTeamGet.php")["user"].ToString());
		Assert.Equal("Champion", Field<TeamPanelScrollItem>(ArenaRankedUserDetailPanel.Instance, "_teamDetail").TeamTitleTextMesh.text);
		Assert.Equal(new int?[] { 2, 6, null, null }, ArenaRankedUserDetailPanel.Instance.UnitsToDisplay.Select(u => u?.UnitNum));
		// Closes the detail panel at once so the next tab button can be pressed.
		ArenaRankedUserDetailPanel.Instance.AnimateOut(true);

		Press("_weeklyRewardsBtn");
		var leagues = Items<ArenaPanelRewardScrollItem>(Field<WeeklyRewardsTab>(ArenaPanel.Instance, "_weeklyRewardsTab"), "_arenaRewardsScrollableArea");
		// A league whose rank object is hidden adds an empty rank, which gives the double space in
		// "Bronze 0  1000".
		Assert.Equal(new[] { "Silver 1200 Rank 100 10", "Bronze 0  1000" }, leagues.Where(i => i.gameObject.activeSelf).Select(i => i.LeagueNameTextMesh.text + " "
			+ i.LeagueRatingTextMesh.text + " " + (i.LeagueRankGO.activeSelf ? i.LeagueRankTextMesh.text : "") + " " + i.RewardsTextMesh[0].text));

		Press("_battlersBtn");
		Press("_refreshBtn");
		RunUntil(() => Count("/arenaOpponentsGetNew.php") == 1);
		// The refresh asks the server for a new list, not the current one.
		Assert.True((bool)LastRequest("/arenaOpponentsGetNew.php")["requestNewList"]);
	}

	// The map's hall-of-fame node: last week's top players with their winning team.
	[Fact]
	public void TheHallOfFameListsLastWeeksTopPlayers()
	{
		Boot();
		Press("HallOfFameNode");
		RunUntil(() => ArenaHallOfFamePanel.Instance.IsShowing);

		var items = Items<ArenaHallOfFamePanelScrollItem>(ArenaHallOfFamePanel.Instance, "_quickScroll");
		Assert.Equal(new[] { "1st Champion 1600" }, items.Where(i => i.gameObject.activeSelf).Select(i => i.TitleTextMesh.text + " " + i.NameTextMesh.text + " " + i.RatingTextMesh.text));
		// The first row's unit icons show that champion's team, here with a level-5 first unit.
		Assert.Equal("Lv 5", items[0].UnitIcons[0].LevelTextMesh.text);
		items[0].Btn.SimulateClick();
		Assert.Equal("Champion", Field<TeamPanelScrollItem>(ArenaRankedUserDetailPanel.Instance, "_teamDetail").TeamTitleTextMesh.text);
		// Opening a row's team detail sends no further request; the top ranks were fetched once.
		Assert.Equal(1, Count("/arenaPrevWeekTopRanks.php"));
	}
}
