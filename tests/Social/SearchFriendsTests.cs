/*
 * Checks adding friends by name and from a battle helper's details. Search boots, opens Add
 * friend, types the name, presses Search and waits 2 s, so each test reads the outcome straight
 * after. Known names are refused before any request; only an unknown name reaches
 * friendSearchAndAdd, whose error text is shown as it comes.
 */
using UnityEngine;
using Xunit;

public class SearchFriendsTests : SocialTest
{
	// Social > Add friend, the name typed in the search field, then Search.
	void Search(string name)
	{
		BootAndCloseCalendar();
		Press("FriendsBtn");
		Child<tk2dUIItem>(SocialPanel.Instance, "_addFriendBtn").SimulateClick();
		Run(1f);
		Press("_searchField");
		Type(name);
		Press("_searchBtn");
		Run(2f);
	}

	[Fact]
	public void SearchingANameSendsThemAFriendRequest()
	{
		Search("Stranger");

		var request = LastRequest("/friendSearchAndAdd.php");
		// The request carries the player's own name as userName and the searched name as
		// friendName; the found player lands in PendingOtherApproval.
		Assert.Equal("Player", request["userName"].ToString());
		Assert.Equal("Stranger", request["friendName"].ToString());
		Assert.Equal("5f0a00000000000000000005", User.Friends.PendingOtherApproval[0].MongoId);
		Assert.Equal("A friend request has been sent to Stranger!", DialogText);
		// No Facebook account is linked: no Facebook friends are looked up.
		Assert.Equal(0, Count("/friendSearchFbList.php"));
		Assert.False(Child<tk2dUIQuickScrollableArea>(SearchFriendsPanel.Instance, "_fbFriendsQuickScrollArea").gameObject.activeSelf);
	}

	[Theory]
	[InlineData("Player", "Cannot add yourself.")]
	[InlineData("FRIENDLY", "User is already in your friend list.")]
	[InlineData("newcomer", "Player has already requested to be your friend. Please check your friend requests!")]
	[InlineData("Nobody", "error:no such player")]
	public void SearchIsRefusedForKnownPlayersAndUnknownNames(string name, string message)
	{
		Server.SetAnswer("friendSearchAndAdd", "error:no such player", true);
		Search(name);

		Assert.Equal(message, DialogText);
		Assert.Empty(User.Friends.PendingOtherApproval);
		// The own name, an existing friend in upper case and a pending requester in lower case are
		// all refused locally, so the check ignores case; only Nobody sends a request.
		Assert.Equal(name == "Nobody" ? 1 : 0, Count("/friendSearchAndAdd.php"));
	}

	// After a battle with a stranger as helper, StageEndPanel offers the helper's details with "add friend".
	[Theory]
	[InlineData("true", "Friend request sent!", 1)]
	[InlineData("error:friend list full", "error:friend list full", 0)]
	public void AddingTheBattleHelperSendsAFriendRequest(string answer, string message, int pending)
	{
		Server.SetAnswer("friendRequest", answer, true);
		BootAndCloseCalendar();
		var helper = new FriendData { MongoId = "5f0a00000000000000000005", Name = "Stranger", Exp = 50 };
		// Sets up the detail panel as the battle end would, with add friend allowed, instead of
		// playing a battle.
		FriendDetailPanel.Instance.AllowAddFriend = true;
		FriendDetailPanel.Instance.FriendDataToDisplay = helper;
		FriendDetailPanel.Instance.AnimateIn();
		Run(1f);

		Press("_addFriendBtn");
		RunUntil(() => Count("/friendRequest.php") == 1);
		Run(1f);
		Assert.Equal("5f0a00000000000000000005", LastRequest("/friendRequest.php")["friendId"].ToString());
		Assert.Equal(message, DialogText);
		// A true answer adds the helper to PendingOtherApproval; an error answer is shown as the
		// dialog and adds nobody.
		Assert.Equal(pending, User.Friends.PendingOtherApproval.Count);
	}
}
