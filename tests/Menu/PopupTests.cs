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

	[Fact]
	public void AskForReviewStopsAskingOnlyWhenAnswered()
	{
		BootToMainMenu();
		var pref = PersistentDataController.Instance.UserPref;
		AskForReviewPanel.Instance.AnimateIn();
		Press("_remindBtn");
		Run(1f);
		Assert.InRange(pref.AskForReviewHibernateTimestamp - 21600, GeneralService.Instance.ServerTimestamp - 2, GeneralService.Instance.ServerTimestamp);
		Assert.DoesNotContain(Server.Requests, r => r.path == "/stopAskForReview.php");
		Assert.False(AskForReviewPanel.Instance.IsShowing);

		AskForReviewPanel.Instance.AnimateIn();
		Press("_noBtn");
		RunUntil(() => Server.Requests.Exists(r => r.path == "/stopAskForReview.php"));
		Assert.Equal(int.MaxValue, pref.AskForReviewHibernateTimestamp);
		Assert.Equal(MongoId, LastRequest("/stopAskForReview.php")["user"].ToString());
	}

	[Fact]
	public void LevelUpAndRewardDialogsShowWhatWasGained()
	{
		BootToMainMenu();
		var levelUp = UserLevelUpDialogPanel.Instance;
		levelUp.NewLevel = 6;
		levelUp.AnimateIn();
		Assert.Equal(("Level 6", "18 To 19", "TEAM COST +1"), (Field<TMPro.TextMeshPro>(levelUp, "_levelTextMesh").text,
			Field<TMPro.TextMeshPro>(levelUp, "_energyTextMesh").text, Field<TMPro.TextMeshPro>(levelUp, "_teamCostTextMesh").text));
		levelUp.BackBtn.SimulateClick();
		Run(1f);
		Assert.False(levelUp.IsShowing);

		var rewards = RewardCollectionPanel.Instance;
		rewards.AnimateIn();
		rewards.Rewards = new[] { new RewardData { Type = RewardData.RewardTypeEnum.Coin, Qty = 500 },
			new RewardData { Type = RewardData.RewardTypeEnum.Unit, Qty = 1, Params = new[] { 5 } } };
		Assert.Equal("Coin x 500\n" + UnitDataService.Instance.GetLocalGameUnitData(5).Name + " x 1",
			Field<TMPro.TextMeshPro>(rewards, "DialogBoxText").text);
		Assert.False(rewards.Icons[2].gameObject.activeSelf);
		Press("OkBtn");
		Run(1f);
		Assert.False(rewards.IsShowing);
	}
}
