/*
 * Tests of the main menu tutorial. Each test sets the server's user answer, boots, and then
 * follows the tutorial panel's title, text and pointer and the requests sent. The three cases are:
 * the tutorial's end recorded when nothing is left to teach, the summon tutorial for a user with
 * gems, and the adventure tutorial for a user with no stage cleared.
 */
using UnityEngine;
using Xunit;

public class TutorialTests : MenuTest
{
	// A user past the story stages who has not had the tutorial's end recorded.
	Newtonsoft.Json.Linq.JObject TutorialUser(int gems)
	{
		// Zeroing TutorialClearedTimestamp leaves the tutorial's end unrecorded. The gem count
		// then picks the path: the tests below get completion with 10 gems and the summon tutorial
		// with 100.
		var user = Data("dataUser");
		user["Progression"]["TutorialClearedTimestamp"] = 0;
		user["Currencies"]["Gems"] = gems;
		user["Records"]["ServerUpdated"]["GemsUsedToSummonUnits"] = 0;
		return user;
	}

	void Tap() => Touch("--tap", "0,0");

	[Fact]
	public void AUserWithNothingLeftToLearnHasTheTutorialRecordedDone()
	{
		Server.SetAnswer("dataUser", TutorialUser(10).ToString());
		BootToMainMenu();
		// Runs the game until the completion request reaches the test server.
		RunUntil(() => Server.Requests.Exists(r => r.path == "/completeTutorial.php"));

		int cleared = PersistentDataController.Instance.User.Progression.TutorialClearedTimestamp;
		// The stored time must lie within ten seconds after 1700000000 and must equal the
		// tutorialCompleteTime sent in the request.
		Assert.InRange(cleared, 1700000000, 1700000010);
		Assert.Equal(cleared, (int)LastRequest("/completeTutorial.php")["tutorialCompleteTime"]);
		Assert.Null(MainMenuTutorialPanel.Reference);
	}

	[Fact]
	public void GemsToSpendStartTheSummonTutorialThatLeadsToTheSummonPanel()
	{
		Server.SetAnswer("dataUser", TutorialUser(100).ToString());
		BootToMainMenu();
		var panel = MainMenuTutorialPanel.Instance;
		// Waits for the text's closing words, so the asserts below see the whole message rather
		// than part of it.
		RunUntil(() => panel.ContentTextMesh.text.EndsWith("C'mon!"));
		Assert.True(panel.IsShowing);
		Assert.Equal("SUMMONING", panel.TitleTextMesh.text);
		Assert.StartsWith("WOW! You've earned 50 <#ffff44>Gems</color>", panel.ContentTextMesh.text);

		Tap();
		Run(1f);
		Assert.True(panel.PointerSprite.gameObject.activeSelf);
		// The pointer is re-parented under the bottom bar's summon button, which is how it points
		// there.
		Assert.Same(MainMenuBtmBar.Instance.SummonBtn.transform, panel.PointerSprite.transform.parent);

		Press("SummonBtn");
		RunUntil(() => panel.ContentTextMesh.text.StartsWith("I heard"));
		Assert.False(panel.PointerSprite.gameObject.activeSelf);
		// Going on into the summon tutorial does not finish the tutorial, so no completion request
		// has been sent.
		Assert.DoesNotContain(Server.Requests, r => r.path == "/completeTutorial.php");
	}

	// A user who has not cleared the first stage: Bob points at world 0's portal (the other nodes hidden), then at
	// the first chapter's node of world 1.
	[Fact]
	public void TheAdventureTutorialLeadsThroughThePortalToTheFirstChapter()
	{
		// An empty StagesCleared object is what makes this user one who has not cleared the first
		// stage.
		ChangeAnswer("dataUser", user => user["Progression"]["StagesCleared"] = new Newtonsoft.Json.Linq.JObject());
		BootToMainMenu();
		var panel = MainMenuTutorialPanel.Instance;
		RunUntil(() => panel.ContentTextMesh.text.EndsWith("Reyn Peninsular!"));
		Assert.Equal("ADVENTURE", panel.TitleTextMesh.text);
		Assert.Null(Node(AdvMapNodeType.Arena));

		Press("World1PortalNode");
		RunUntil(() => panel.ContentTextMesh.text.EndsWith("Collie Town out!"));
		Assert.Equal(1, AdventureMap.Instance.CurWorldId);
		Assert.Same(Node(AdvMapNodeType.AdventureChapter, 1).transform, panel.PointerSprite.transform.parent);
	}
}
