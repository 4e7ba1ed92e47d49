using Xunit;

public class InviteFriendsTests : SocialTest
{
	// Social > Facebook invite: no Facebook session can be opened here, so the game says so and invites nobody.
	[Fact]
	public void FacebookInviteWithoutASessionReportsTheFailure()
	{
		BootAndCloseCalendar();
		Press("FriendsBtn");
		Press("_facebookInviteBtn");
		Run(1f);

		Assert.Equal("Failed to connect to Facebook!", DialogText);
		Assert.Null(SolvaraMonoSingletonPanel<InviteFriendsPanel>.Reference);
		Assert.Equal(0, Count("/accountFbLink.php") + Count("/facebookInvite.php"));
	}
}
