/*
 * Drives the friend list through the social panel and checks what the player sees and what each
 * button sends. OpenFriendList boots, waits 15 s so a new pull is due, opens the chosen list and
 * waits for exactly one friendGetList request before reading the rows. Every test starts there, so
 * a pull that fails or repeats stops them all at that RunUntil. The tests then click a row's
 * buttons and check the requests, the user's friend data and currencies, and the dialogs.
 */
using UnityEngine;
using Xunit;

public class FriendsTests : SocialTest
{
	// Social > a list button: the friend list is pulled again once the last pull is 15 s old, and shown.
	FriendListPanelScrollItem[] OpenFriendList(string button)
	{
		BootAndCloseCalendar();
		// Without these 15 s the list is not pulled again, and the wait below for one
		// friendGetList request never ends.
		Run(15f);
		Press("FriendsBtn");
		Child<tk2dUIItem>(SocialPanel.Instance, button).SimulateClick();
		RunUntil(() => Count("/friendGetList.php") == 1 && UserDataService.Instance.IsFriendDataPulled);
		Run(1f);
		return Rows<FriendListPanelScrollItem>(FriendListPanel.Instance);
	}

	[Fact]
	public void FriendListShowsTheFriendAndSendsOrbsOnceADay()
	{
		var friend = OpenFriendList("_friendListBtn")[0];
		Assert.Equal("Friendly", friend.NameTextMesh.text);
		Assert.Equal("Last login:\n0 day ago", friend.DetailsTextMesh.text);
		Assert.Equal("1/30", Child<TMPro.TextMeshPro>(FriendListPanel.Instance, "_friendCountTextMesh").text);

		friend.Btn2.SimulateClick();
		// The orbs go from 200 to 205 and the send time is stored; the second click below is then
		// refused without a request because that time is less than a day old.
		RunUntil(() => User.Currencies.Orbs == 205);
		Assert.Equal("5f0a00000000000000000002", LastRequest("/friendSendOrbs.php")["friend"].ToString());
		Assert.Equal(1700000000, User.Friends.Active[0].LastOrbSendTime);

		friend.Btn2.SimulateClick();
		Run(1f);
		Assert.Equal("You can only send orbs the same friend once a day.", DialogText);
		Assert.Equal(1, Count("/friendSendOrbs.php"));
	}

	[Fact]
	public void FailedOrbSendingIsUndone()
	{
		// The error answer makes the game undo the send: the send time goes back to 0 and the orbs
		// stay at 200.
		Server.SetAnswer("friendSendOrbs", "error:not a friend", true);
		var friend = OpenFriendList("_friendListBtn")[0];
		friend.Btn2.SimulateClick();
		RunUntil(() => Count("/friendSendOrbs.php") == 1);
		Run(1f);
		Assert.Equal(0, User.Friends.Active[0].LastOrbSendTime);
		Assert.Equal(200, User.Currencies.Orbs);
	}

	[Theory]
	[InlineData("OkBtn", 0)]
	[InlineData("CancelBtn", 1)]
	public void UnfriendingAsksFirst(string answer, int friendsLeft)
	{
		OpenFriendList("_friendListBtn")[0].Btn1.SimulateClick();
		Run(1f);
		Assert.Equal("This player will be permanently removed from your friends list! Proceed?", DialogText);
		// OkBtn removes the only friend (0 left, one friendRemove request, count 0/30); CancelBtn
		// keeps it (1 left, no request, 1/30).
		Press(answer);
		Run(2f);
		Assert.Equal(friendsLeft, User.Friends.Active.Count);
		Assert.Equal(1 - friendsLeft, Count("/friendRemove.php"));
		Assert.Equal(friendsLeft + "/30", Child<TMPro.TextMeshPro>(FriendListPanel.Instance, "_friendCountTextMesh").text);
	}

	[Theory]
	[InlineData(true, "/friendAccept.php", 2)]
	[InlineData(false, "/friendRemove.php", 1)]
	public void FriendRequestIsAcceptedOrRejected(bool accept, string endpoint, int friends)
	{
		var request = OpenFriendList("_friendRequestBtn")[0];
		Assert.Equal("Newcomer", request.NameTextMesh.text);
		Assert.Equal("Accept", request.Btn1TextMesh.text);

		(accept ? request.Btn1 : request.Btn2).SimulateClick();
		// Accept is Btn1 and sends friendAccept, giving 2 friends; reject is Btn2 and sends
		// friendRemove, leaving 1; either way the pending request is gone.
		RunUntil(() => User.Friends.PendingSelfApproval.Count == 0);
		Assert.Equal("5f0a00000000000000000004", LastRequest(endpoint)["friendId"].ToString());
		Assert.Equal(friends, User.Friends.Active.Count);
	}

	[Fact]
	public void FriendDetailShowsTheFriendAndSendsAnOrb()
	{
		OpenFriendList("_friendListBtn")[0].MainBtn.SimulateClick();
		Run(1f);
		var detail = FriendDetailPanel.Instance;
		Assert.True(detail.IsShowing);
		Assert.Equal("Friendly", Child<TMPro.TextMeshPro>(detail, "_nameTextMesh").text);
		// The add button is hidden because the shown player is already a friend, while unfriend is
		// offered.
		Assert.False(Child<tk2dUIItem>(detail, "_addFriendBtn").gameObject.activeSelf);
		Assert.True(Child<tk2dUIItem>(detail, "_unfriendBtn").gameObject.activeSelf);

		Child<tk2dUIItem>(detail, "_sendOrbBtn").SimulateClick();
		RunUntil(() => User.Currencies.Orbs == 205);
		// Sending an orb from the detail panel also closes it.
		Assert.False(detail.IsShowing);
	}
}
