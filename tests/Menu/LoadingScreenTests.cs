/*
 * These tests drive the scene transition overlay by hand. Each one blocks the scene change, sets
 * the scene to load, and cycles the overlay out and in until the wanted tip variant shows, with at
 * most four tries. A third test makes one server call fail and checks the load spinner, the retry
 * dialog and the resent request.
 */
using UnityEngine;
using Xunit;

public class LoadingScreenTests : MenuTest
{
	[Fact]
	public void TipsOverlayShowsAWebTipAndLoadsTheSceneOnlyWhenAllowedAndTapped()
	{
		BootToMainMenu();
		CloseBootPopups();
		var overlay = SceneTransitionTipsOverlay.Instance;
		var oldMap = AdventureMap.Instance;

		overlay.AllowSceneChange = false; // as LeaveGame does, until the result is sent
		overlay.SceneToLoad = "MainMenuScene";
		// Each showing has the next of the tip variants: within four, the one from the web.
		for (int i = 0; i < 4 && overlay.GetComponentInChildren<SceneTransitionCustomFromWeb>() == null; i++)
		{
			// Out then in brings up the next variant, and three game seconds let it load,
			// including the web tip's request to the server.
			overlay.AnimateOut();
			overlay.AnimateIn();
			Run(3f);
		}
		Assert.StartsWith("Loading", Field<TMPro.TextMeshPro>(overlay, "_indicatorText").text);
		Assert.Contains(Server.Requests, r => r.path == "/screenTransitionTip.php");
		Assert.True(overlay.GetComponentInChildren<SceneTransitionCustomFromWeb>().WebTextureRenderer.enabled);

		// Once the change is allowed, the overlay shows it is ready but still waits for a tap.
		overlay.AllowSceneChange = true;
		Run(4f);
		Assert.True(Field<TMPro.TextMeshPro>(overlay, "_readyText").gameObject.activeSelf);
		Assert.Equal("Tap to Continue", Field<TMPro.TextMeshPro>(overlay, "_indicatorText").text);
		Assert.True(oldMap != null); // the scene waits for the tap

		Press("_continueBtn");
		// A destroyed Unity object compares equal to null, so this waits for the old scene's map
		// to be unloaded.
		RunUntil(() => oldMap == null, 5f);
		Assert.Equal("MainMenuScene", Application.loadedLevelName);
	}

	// The sparks tip shows the portraits of its four units.
	[Fact]
	public void SparksTipShowsItsUnitsPortraits()
	{
		BootToMainMenu();
		CloseBootPopups();
		var overlay = SceneTransitionTipsOverlay.Instance;
		overlay.AllowSceneChange = false;
		overlay.SceneToLoad = "MainMenuScene";
		for (int i = 0; i < 4 && overlay.GetComponentInChildren<ScreenTransitionSparks>() == null; i++)
		{
			overlay.AnimateOut();
			overlay.AnimateIn();
			Run(3f);
		}
		var sparks = overlay.GetComponentInChildren<ScreenTransitionSparks>();
		// The sprites are compared by reference against the asset manager's portraits, in this
		// unit order.
		int[] units = { 146, 149, 152, 158 };
		for (int i = 0; i < units.Length; i++)
			Assert.Same(DynamicAssetsManager.Instance.GetPortraitSpriteByUnit(units[i]), sparks.UnitSprites[i].sprite);
	}

	[Fact]
	public void AFailedCallShowsTheSpinnerThenARetryDialogThatSendsAgain()
	{
		var user = Data("dataUser");
		// This season differs from the one in the good answer (19675), so the effect of the retry
		// can be seen.
		user["BattleTower"]["Season"] = 19000;
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();
		CloseBootPopups();
		Server.SetAnswer("battleTowerCurStageGet", "not json"); // the server fails (HTTP 500)

		Press("TowerPortalNode");
		RunUntil(() => LoadSpinnerDialogPanel.Reference != null && LoadSpinnerDialogPanel.Instance.IsShowing);
		RunUntil(() => DialogPanel.Reference != null && DialogPanel.Instance.IsShowing);
		Assert.Equal("Connection Error", DialogPanel.Instance.Title.text);
		Assert.False(LoadSpinnerDialogPanel.Instance.IsShowing);
		// The failed call left the user's data as it was.
		Assert.Equal(19000, PersistentDataController.Instance.User.BattleTower.Season);

		// The good answer comes back from its data file before the retry, so the second request
		// succeeds.
		Server.SetAnswer("battleTowerCurStageGet", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "battleTowerCurStageGet.json")));
		DialogPanel.Instance.OkBtn.SimulateClick();
		RunUntil(() => PersistentDataController.Instance.User.BattleTower.Season == 19675);
		// Two requests reached the server: the failed one and the retry.
		Assert.Equal(2, Server.Requests.FindAll(r => r.path == "/battleTowerCurStageGet.php").Count);
		Assert.False(DialogPanel.Instance.IsShowing);
	}
}
