using UnityEngine;
using Xunit;

// Live duel through Photon. Alone in the room (PUN offline), the host's side runs up to the start button; the start
// (HostPrepareGame) needs the challenger's player properties, and the RPCs go to the others.
public class LiveDuelTests : PvpTest
{
	void ChooseTeamAfter(string modeButton)
	{
		Boot();
		Press("LiveDuelNode");
		Press(modeButton);
		Press("_selectedTeamSearchOrHostGameBtn");
	}

	// Host -> team -> "Host Game": the room "<name>duel" for two, the host's team shown, no start while alone.
	[Fact]
	public void TheHostOpensADuelRoomAndCannotStartAlone()
	{
		ChooseTeamAfter("_hostGameBtn");
		RunUntil(() => PhotonNetwork.inRoom && !DialogPanel.Instance.IsShowing);

		Assert.Equal(("Playerduel", 2), (PhotonNetwork.room.name, PhotonNetwork.room.maxPlayers));
		Assert.Equal(("Player", 520), (PhotonNetwork.player.customProperties["name"], PhotonNetwork.player.customProperties["exp"]));
		var host = Field<TeamPanelScrollItem>(LiveDuelPanel.Instance, "_hostTeamDisplay");
		Assert.Equal("Player", host.TeamTitleTextMesh.text);
		Assert.True(Field<GameObject>(LiveDuelPanel.Instance, "_waitingForPlayerTitleGO").activeSelf);
		Assert.False(Field<TeamPanelScrollItem>(LiveDuelPanel.Instance, "_challengerTeamDisplay").gameObject.activeSelf);

		Press("_startBattleBtn");
		Assert.Equal("Cannot start game with only 1 player", DialogText);
		Assert.True(PhotonNetwork.room.visible);
	}

	// Matchmaking: no room to join here, so one is opened carrying the team's meta score in C0, the lobby column that
	// joiners filter on (3 units, rarity 1, level 3: 3 x (round(3 x 1 / 2) + 10) = 36); nobody comes, so it is left.
	[Fact]
	public void MatchmakingOpensARoomWithTheTeamsMetaScoreAndLeavesItWhenNobodyComes()
	{
		ChooseTeamAfter("_randomGameBtn");
		RunUntil(() => PhotonNetwork.inRoom, 40f);

		Assert.Equal(36, PhotonNetwork.room.customProperties["C0"]);
		Assert.Equal(2, PhotonNetwork.room.maxPlayers);
		RunUntil(() => !PhotonNetwork.inRoom, 25f);
	}

	// The team picked in the team select (the second, one unit: 12), not the active team (36), gives the meta score.
	[Fact]
	public void MatchmakingScoresTheTeamPicked()
	{
		ChangeAnswer("dataUser", user => user["TeamData"][1][0] = user["TeamData"][0][0]);
		Boot();
		Press("LiveDuelNode");
		Press("_randomGameBtn");
		Press("_teamSelectRightBtn");
		Press("_selectedTeamSearchOrHostGameBtn");
		RunUntil(() => PhotonNetwork.inRoom, 40f);

		Assert.Equal(12, PhotonNetwork.room.customProperties["C0"]);
	}

	[Fact]
	public void JoiningADuelNobodyHostsFails()
	{
		Boot();
		Press("LiveDuelNode");
		Press("_joinGameBtn");
		Press("_hostNameInput");
		Type("Nobody");
		Press("_selectedTeamSearchOrHostGameBtn");
		Run(1f);

		Assert.Equal("Game does not exist", DialogText);
		Assert.False(PhotonNetwork.inRoom);
	}
}
