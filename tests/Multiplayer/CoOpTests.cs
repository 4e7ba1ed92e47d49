using System.Linq;
using UnityEngine;
using Xunit;

// Co-op through Photon. With this machine alone in the room (PUN offline), the host's side runs up to the start
// button; the start itself needs a second player (playerCount > 1), and the RPCs go to the others.
public class CoOpTests : PvpTest
{
	static string[] RoomRows() => Field<tk2dUIQuickScrollableArea>(CoOpPanel.Instance, "_joinedRoomQuickScroll").ScrollListItemInstances
		.Cast<CoOpPanelJoinedRoomPlayerScrollItem>().Select(i => (i.PlayerCountTextMesh.text + " " + i.UsernameTextMesh.text + " " + i.UnitLvlTextMesh.text).Trim()).ToArray();

	// Stage list co-op button -> PreBattlePanel (host team) -> Start: the room "<name>coop" for the stage.
	[Fact]
	public void TheHostOpensARoomForTheStageAndCannotStartAlone()
	{
		Boot();
		OpenChapterFromMap(1);
		((AdventurePanelStageScrollItem)AdventurePanel.Instance.StageQuickScroll.ScrollListItemInstances[0]).StartCoOpBtn.SimulateClick();
		Assert.Equal(PreBattlePanel.State.SelectingHostTeam, PreBattlePanel.Instance.PanelState);
		Press("_startBtn");
		RunUntil(() => PhotonNetwork.inRoom && !DialogPanel.Instance.IsShowing);

		Assert.Equal(("Playercoop", 5, true), (PhotonNetwork.room.name, PhotonNetwork.room.maxPlayers, PhotonNetwork.room.visible));
		Assert.Equal("Green Valley\nForest Edge", PhotonNetwork.room.customProperties["stageNChapterName"]);
		Assert.Equal(MongoId, PhotonNetwork.playerName);
		Assert.Equal(("Player", 0), (PhotonNetwork.player.customProperties["name"], PhotonNetwork.player.customProperties["playerIdx"]));
		Assert.Contains("5f0a000000000000000000a1", (string)PhotonNetwork.player.customProperties["team"]);
		Assert.True(CoOpPanel.Instance.IsShowing);
		Assert.Equal("Green Valley\nForest Edge", Field<TMPro.TextMeshPro>(CoOpPanel.Instance, "_stageNameTextmesh").text);
		Assert.Equal(new[] { "P1 Player LV 3", "Waiting for players...", "Waiting for players...", "Waiting for players...", "Waiting for players.." }, RoomRows());

		Press("_startBattleBtn");
		Assert.Equal("Cannot start game with only 1 player", DialogText);
		Run(1f);
		Assert.True(PhotonNetwork.room.visible);
		Assert.Equal(0, Count("/stageStartCoop.php"));
	}

	// The tower stage's co-op button: a room for two, marked as a tower game, listing the host's tower team.
	[Fact]
	public void TheTowerHostOpensARoomForTwo()
	{
		Boot();
		OpenBattleTower();
		PickTowerUnit(0, 2);
		BattleTowerPanel.Instance.StageTab.CoOpBtn.SimulateClick();
		RunUntil(() => PhotonNetwork.inRoom && !DialogPanel.Instance.IsShowing);

		Assert.Equal(("Playercoop", 2), (PhotonNetwork.room.name, PhotonNetwork.room.maxPlayers));
		Assert.Equal(("Battle Tower Stage 1", "iconBattleTower"), (PhotonNetwork.room.customProperties["stageNChapterName"], PhotonNetwork.room.customProperties["chapterIcon"]));
		Assert.Equal(new[] { "P1 Player LV 3", "P1 Player", "P1 Player", "P1 Player", "Waiting for players..." }, RoomRows());
		Assert.True(CoOpPanel.Instance.IsHost);
	}

	// Join: the host's name is checked, then the room "<host>coop" is looked for.
	[Theory]
	[InlineData("Bob", "Host's username should be more than 3 characters long.")]
	[InlineData("Player", "You cannot join your own game.")]
	[InlineData("Nobody", "Game does not exist")]
	public void JoiningNeedsAnotherHostsOpenRoom(string host, string message)
	{
		Boot();
		Press("_coOpHotkey"); // the player's piece goes to the map's co-op node, then the panel opens
		RunUntil(() => CoOpPanel.Instance.IsShowing);
		Press("_joinGameBtn");
		Press("_hostNameInput");
		Type(host);
		Press("_selectedTeamSearchGameBtn");
		Run(1f);

		Assert.Equal(message, DialogText);
		Assert.False(PhotonNetwork.inRoom);
		Assert.Equal(host == "Nobody", PhotonNetwork.connected);
	}
}
