using UnityEngine;
using Xunit;

public class PopupTests : MenuTest
{
	[Fact]
	public void NewsPopupShowsOnceADayAndClosesWhenThePageCannotLoad()
	{
		BootToMainMenu();
		var pref = PersistentDataController.Instance.UserPref;
		Assert.NotEqual(0, pref.NewsPanelLastViewTimestamp); // shown at boot (level 5, not seen today), then closed
		Assert.False(WebViewPanel.ShowNews);
		Assert.Null(WebViewPanel.Reference);
		Assert.Equal(GeneralService.Instance.TryGetServerTime / 86400, pref.NewsPanelLastViewTimestamp / 86400);
	}

	// "Remind me later" on the review prompt (a won stage shows it, EndTests) only puts it off for 6 hours.
	[Fact]
	public void AskForReviewLaterOnlyPutsItOff()
	{
		BootToMainMenu();
		var pref = PersistentDataController.Instance.UserPref;
		AskForReviewPanel.Instance.AnimateIn();
		Press("_remindBtn");
		Run(1f);
		Assert.InRange(pref.AskForReviewHibernateTimestamp - 21600, GeneralService.Instance.ServerTimestamp - 2, GeneralService.Instance.ServerTimestamp);
		Assert.DoesNotContain(Server.Requests, r => r.path == "/stopAskForReview.php");
		Assert.False(AskForReviewPanel.Instance.IsShowing);
	}
}
