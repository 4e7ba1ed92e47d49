/*
 * Tests of the settings panel, which each test reaches from the main menu by pressing buttons by
 * name. One test checks which panel, and in which mode, each settings button opens. The other
 * checks that switching the sound off is written to the device's save file.
 */
using UnityEngine;
using Xunit;

public class SettingsTests : MenuTest
{
	/// <summary>
	/// Starts from HomeBtn so that each call in a row begins on the same screen, whatever panel the
	/// last call left open. The one-second runs let each panel finish opening before the next
	/// press.
	/// </summary>
	void OpenSettingsAndPress(string button)
	{
		Press("HomeBtn");
		Run(1f);
		Press("SettingsBtn");
		Run(1f);
		Assert.True(SettingsPanel.Instance.IsShowing);
		Press(button);
		Run(1f);
	}

	[Fact]
	public void SettingsButtonsLeadToLanguagePromoCodeAndGoPlayLink()
	{
		BootToMainMenu();
		CloseBootPopups();

		OpenSettingsAndPress("_languageBtn");
		Assert.True(LanguagePanel.Instance.IsShowing);
		OpenSettingsAndPress("_promoCodeBtn");
		Assert.True(PromoCodePanel.Instance.IsShowing);
		// The promo-code button opens its panel in account-restore mode, read from the private
		// _mode field through Field.
		Assert.Equal(PromoCodePanel.Mode.AccountRestore, Field<PromoCodePanel.Mode>(PromoCodePanel.Instance, "_mode"));
		OpenSettingsAndPress("_goPlayLinkBtn");
		Assert.True(GoPlayLoginPanel.Instance.IsShowing);
		Assert.Equal(GoPlayLoginPanel.ModeEnum.Link, GoPlayLoginPanel.Instance.Mode);
	}

	[Fact]
	public void SoundTogglesAreSavedOnTheDevice()
	{
		BootToMainMenu();
		CloseBootPopups();
		OpenSettingsAndPress("_bgmToggleBtn");
		// No Run is needed between the two presses, because the settings panel stays open after
		// the music toggle.
		Press("_soundToggleBtn");

		Assert.False(tk2dUIAudioManager.Instance.BgmOn);
		// Reads the save back through EncryptedFileStream and parses it as JSON. This checks what
		// was stored on disk, not only the audio manager's state in memory.
		var saved = Newtonsoft.Json.Linq.JObject.Parse(EncryptedFileStream.Read(Application.persistentDataPath + "/gameData.dat"));
		Assert.False((bool)saved["UserPref"]["BGMOn"]);
		Assert.False((bool)saved["UserPref"]["SoundOn"]);
	}
}
