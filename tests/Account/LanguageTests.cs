using UnityEngine;
using Xunit;

public class LanguageTests : AccountTest
{
	[Fact]
	public void ChoosingThaiPullsItsLanguagePackAndReloadsTheGame()
	{
		BootToMainMenu();
		Press("SettingsBtn");
		Press("_languageBtn");
		RunUntil(() => SolvaraMonoSingletonPanel<LanguagePanel>.Instance.IsShowing);
		Press("ThaiBtn");
		Press("ConfirmBtn");
		RunUntil(() => Application.loadedLevelName == "PreLoadScene");

		var pull = LastRequest("/dataLanguage.php");
		Assert.Equal("includeThaiTranslation.php", pull["dataPHP"].ToString());
		Assert.Equal(0, (int)pull["dataVersion"]);
		Assert.Equal(Language.Thai, User.PreferredLanguage);
		Assert.Equal(Language.Thai, PersistentDataController.Instance.LanguagePack.CurrentLanguage);
		RunUntil(() => Application.loadedLevelName == "MainMenuScene"); // the boot loads the Thai font and goes on
		// The chat bar's channel placeholder shows in Thai.
		RunUntil(() => Field<UnityEngine.UI.Text>(ChatInterface.Instance, "_channelFieldPlaceholderText").text == "ช่อง 1");
	}

	// A language pack answer that is not the pack (a Wi-Fi sign-in page in its place) is pulled again: the boot goes on
	// once the pack comes.
	[Fact]
	public void ALanguagePackAnswerThatIsNotThePackIsPulledAgain()
	{
		BootToMainMenu();
		Server.SetAnswer("dataLanguage", "<html>Sign in to the Wi-Fi</html>", true);
		Press("SettingsBtn");
		Press("_languageBtn");
		RunUntil(() => SolvaraMonoSingletonPanel<LanguagePanel>.Instance.IsShowing);
		Press("ThaiBtn");
		Press("ConfirmBtn");
		RunUntil(() => Count("/dataLanguage.php") > 0);
		Run(1f);

		Server.SetAnswer("dataLanguage", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "dataLanguage.includeThaiTranslation.php.json")));
		RunUntil(() => Application.loadedLevelName == "MainMenuScene" && PersistentDataController.Instance.LanguagePack.CurrentLanguage == Language.Thai);
	}
}
