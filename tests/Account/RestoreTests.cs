using UnityEngine;
using Xunit;

public class RestoreTests : AccountTest
{
	// The password log-in buttons are wired in the China build only (GameGlobals.Region is SouthEastAsia here), so the
	// restore is asked of UserDataService as LoginPanel.HandleBSLoginOnClick / HandleBSResetPasswordOnClick ask it.
	[Fact]
	public void PasswordRestoreOnTheFirstScreenContinuesWithTheRestoredAccount()
	{
		FirstLaunch();
		RunUntil(() => GameObject.Find("StartGameBtn")?.activeInHierarchy == true);
		string forgetAnswer = null;
		UserDataService.Instance.ForgetPassword("Player", "player@example.com", (ok, text) => forgetAnswer = text);
		UserDataService.Instance.RestoreUsingPassword("Player", "secret", (ok, text) => { });
		RunUntil(() => Application.loadedLevelName == "MainMenuScene");

		Assert.Equal("A new password has been sent to your email.", forgetAnswer);
		Assert.Equal("player@example.com", LastRequest("/accountPasswordForget.php")["email"].ToString());
		var restore = LastRequest("/accountPasswordRestore.php");
		Assert.Equal("Player", restore["userName"].ToString());
		Assert.Equal("secret", restore["password"].ToString());
		Assert.Equal(MongoId, User.MongoId);
		Assert.Equal("Player", User.Name);
		Assert.Equal(MongoId, SolvaraAES.Instance.Decrypt(PlayerPrefs.GetString("MongoId")));
	}

	[Fact]
	public void WrongPasswordShowsTheServersReasonAndRestoresNothing()
	{
		Server.SetAnswer("accountPasswordRestore", "error: Wrong username or password", plain: true);
		FirstLaunch();
		RunUntil(() => GameObject.Find("StartGameBtn")?.activeInHierarchy == true);
		bool? success = null;
		UserDataService.Instance.RestoreUsingPassword("Player", "wrong", (ok, text) => success = ok);
		RunUntil(() => success != null);

		Assert.False(success);
		Assert.Equal("Wrong username or password", Dialog.DialogBoxText.text);
		Assert.Null(User.MongoId);
	}

	// The sign-in stand-in answers that no Facebook account is linked: the restore stops before asking the server.
	[Fact]
	public void FacebookRestoreWithoutASessionLeavesTheNewPlayerOnTheFirstScreen()
	{
		FirstLaunch();
		Press("FBRestoreBtn");
		Run(2f);

		Assert.Equal(0, Count("/accountFbRestore.php"));
		Assert.Null(User.MongoId);
		Assert.Equal("PreLoadScene", Application.loadedLevelName);
		Assert.True(GameObject.Find("StartGameBtn").activeInHierarchy);
	}
}
