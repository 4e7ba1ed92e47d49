/*
 * These tests cover platform services on a booted game: push registration, an ad mission with no
 * ad to show, dynamic asset loading, and pulling a language pack. Where a test needs it, the
 * server's answers are edited before the boot. The checks then read the user's data, the saved
 * game file and the server's recorded requests.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class PlatformTests : MenuTest
{
	[Fact]
	public void WithoutPushServiceTheDeviceIsNotRegistered()
	{
		BootToMainMenu();
		Run(3f);
		Assert.False(NotificationService.Instance.IsRegistrationComplete);
		Assert.DoesNotContain(Server.Requests, r => r.path == "/notificationRegistration.php");
		Assert.Equal("-1", PersistentDataController.Instance.UserPref.DeviceToken); // none sent
	}

	[Fact]
	public void AViewAdMissionFindsNoAdAndGrantsNothing()
	{
		// The user's data gets a daily ViewAd mission worth 5 gems, so the mission list has a row
		// for it.
		var user = Data("dataUser");
		((JArray)user["DailyMissions"]).Add(JObject.Parse(
			"{\"_id\": 3, \"SortPriority\": 3, \"Title\": \"Watch\", \"Type\": \"ViewAd\", \"TargetValue\": 1, \"MissionParams\": [0], \"Reward\": {\"Type\": \"Gem\", \"Qty\": 5}, \"Claimed\": false}"));
		Server.SetAnswer("dataUser", user.ToString());
		BootToMainMenu();
		CloseBootPopups();
		Press("_missionBtn");
		Run(1f);
		int gems = PersistentDataController.Instance.User.Currencies.Gems;

		MissionPanelScrollItem adItem = null;
		// The row is found by its mission's type, not by its place in the list.
		foreach (MissionPanelScrollItem item in MissionPanel.Instance.QuickScrollableArea.ScrollListItemInstances)
			if (item.AttachedMission != null && item.AttachedMission.Type == MissionType.ViewAd) adItem = item;
		Assert.Equal("Play", adItem.CollectBtnTextmesh.text);
		adItem.CollectBtn.SimulateClick();
		Run(1f);

		// With no ad to show, a dialog says so. The gems, the mission, the ads-viewed record and
		// the claim endpoint are all left untouched.
		Assert.Equal("No Ads", DialogPanel.Instance.Title.text);
		Assert.Equal(gems, PersistentDataController.Instance.User.Currencies.Gems);
		Assert.False(adItem.AttachedMission.Claimed);
		Assert.Equal(0, PersistentDataController.Instance.User.Records.ServerUpdated.MissionAdsViewed);
		Assert.DoesNotContain(Server.Requests, r => r.path == "/missionClaimDaily.php");
	}

	[Fact]
	public void AssetsAreCheckedAndServedByTheirGetters()
	{
		BootToMainMenu();
		var assets = DynamicAssetsManager.Instance;
		Assert.True(assets.IsLoadingComplete);
		Assert.Contains(Server.Requests, r => r.path == "/dynamicAssetsHashes.php");
		Assert.Equal("5", assets.GetPortraitSpriteByUnit(5).name); // bundle 0: the game's own Resources
		Assert.Equal("9", assets.GetDiscSpriteByUnit(9).name);
		// Skills load by type and name as instances of their own classes.
		Assert.IsType<VenomSS>(assets.LoadSkill(SkillType.ss, "VenomSS"));
		Assert.IsType<JabFS>(assets.LoadSkill(SkillType.fs, "JabFS"));
	}

	[Fact]
	public void AChosenLanguagesPackIsPulledSavedAndTheGameRestarts()
	{
		// This is the pack the server sends back, with one translated entry to look for in the
		// saved data.
		var pack = new JObject { ["CurrentLanguage"] = "Vietnamese", ["Version"] = 2, ["Dictionary"] = new JObject { ["Channel 1"] = "Kênh 1" } };
		Server.SetAnswer("dataLanguage", pack.ToString());
		BootToMainMenu();
		CloseBootPopups();
		Press("SettingsBtn");
		Run(1f);
		Press("_languageBtn");
		Run(1f);
		Press("VietnameseBtn");
		Press("ConfirmBtn");
		// Confirming the language sends the game back to PreLoadScene.
		RunUntil(() => Application.loadedLevelName == "PreLoadScene");

		var request = LastRequest("/dataLanguage.php");
		Assert.Equal((int)Language.Vietnamese, (int)request["preferredLanguage"]);
		Assert.Equal("includeVietnameseTranslation.php", request["dataPHP"].ToString());
		Assert.Equal(0, (int)request["dataVersion"]);
		// The game data file is read back decrypted, to show that the pulled dictionary was
		// written to disk.
		var saved = JObject.Parse(EncryptedFileStream.Read(Application.persistentDataPath + "/gameData.dat"));
		Assert.Equal("Kênh 1", saved["LanguagePack"]["Dictionary"]["Channel 1"].ToString());
		Assert.Equal(Language.Vietnamese, PersistentDataController.Instance.LanguagePack.CurrentLanguage);
	}
}
