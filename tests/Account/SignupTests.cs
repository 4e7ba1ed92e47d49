/*
 * Plays the demo battle on a new device, then picks a starter and logs in as guest. It checks the
 * accountNew request, and that the returned MongoId is stored encrypted and sent with the next
 * user data pull.
 */
using UnityEngine;
using Xunit;

public class SignupTests : AccountTest
{
	[Fact]
	public void AfterTheDemoBattlePickingAStarterAndPlayingAsGuestCreatesTheAccount()
	{
		Application.LoadLevel("PreLoadScene");
		PlayDemo();
		RunUntil(() => Application.loadedLevelName == "PreLoadScene");
		Assert.True(PersistentDataController.Instance.UserPref.WentThroughDemoGame);
		Press("_unitSelectionBtns1");
		Press("_okBtn");
		RunUntil(() => SolvaraMonoSingletonPanel<LoginPanel>.Instance.IsShowing);
		Press("NameInput");
		Type("Bobby");
		Press("GuestLoginBtn");
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");

		var signup = LastRequest("/accountNew.php");
		Assert.Equal("Bobby", signup["name"].ToString());
		// The _unitSelectionBtns1 pressed above is sent as unit 5.
		Assert.Equal(5, (int)signup["unit"]);
		Assert.Equal("0", signup["fbId"].ToString());
		Assert.Equal(MongoId, User.MongoId);
		Assert.Equal(MongoId, SolvaraAES.Instance.Decrypt(PlayerPrefs.GetString("MongoId")));
		Assert.Equal(MongoId, LastRequest("/dataUser.php")["user"].ToString());
	}
}
