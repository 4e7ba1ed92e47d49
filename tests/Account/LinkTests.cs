using Xunit;

public class LinkTests : AccountTest
{
	// No Facebook session ever opens under the sign-in stand-in, so LinkFacebookAccount (/accountFbLink.php) is never
	// reached; what runs is the settings' link button meeting the failed log-in.
	[Fact]
	public void FacebookLinkWithoutASessionReportsTheFailureAndLinksNothing()
	{
		BootToMainMenu();
		Press("SettingsBtn");
		Press("_facebookLinkBtn");
		RunUntil(() => Dialog.IsShowing);

		Assert.Equal("Error", Dialog.Title.text);
		Assert.Equal("Failed to connect to Facebook!", Dialog.DialogBoxText.text);
		Assert.Equal(0, Count("/accountFbLink.php"));
		Assert.Equal("0", User.FacebookId);
	}
}
