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
}
