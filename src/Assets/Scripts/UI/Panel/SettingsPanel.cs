/*
 * A settings panel that wires buttons to other panels (language, gallery, promo code restore,
 * GoPlay link), links the account to Facebook, and toggles music and sound. The toggles are kept
 * in PersistentDataController.UserPref and saved locally. Each opening refreshes the toggle states
 * and highlights the Settings button on the bottom bar.
 */
using UnityEngine;

public class SettingsPanel : NonStackablePanel<SettingsPanel> {

	[SerializeField]
	private tk2dUIItem _languageBtn;
	[SerializeField]
	private tk2dUIItem _galleryBtn;
	[SerializeField]
	private tk2dUIItem _promoCodeBtn;
	[SerializeField]
	private tk2dUIItem _facebookLinkBtn;
	[SerializeField]
	private tk2dUIItem _goPlayLinkBtn;
	[SerializeField]
	private tk2dUIToggleButton _bgmToggleBtn;
	[SerializeField]
	private tk2dUIToggleButton _soundToggleBtn;

	private bool _isInitialised;

	public override void AnimateIn(float offset = 0.0f) {
		base.AnimateIn(offset);

		// Handlers are attached on the first opening only, since AnimateIn runs on every opening.
		if (!_isInitialised) {
			_isInitialised = true;

			// Back goes through the bottom bar's home button, not AnimateOut.
			_backBtn.OnClick += () => SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();
			_languageBtn.OnClick += () => {
				// The Middle East region uses its own language panel; every other region uses the
				// default one.
				if (GameGlobals.Region == ReleaseRegion.MiddleEast) {
					SolvaraMonoSingletonPanel<LanguagePanelMENA>.Instance.AnimateIn();
				}
				else {
					SolvaraMonoSingletonPanel<LanguagePanel>.Instance.AnimateIn();
				}
			};
			_galleryBtn.OnClick += () => {
				// The inventory panel is switched to Pokedex mode before it opens, so it shows as
				// a gallery.
				SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.Mode = UnitsInventoryPanel.ModeEnum.Pokedex;
				SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance.AnimateIn();
			};
			_promoCodeBtn.OnClick += () => {
				SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<PromoCodePanel>.Instance.SetDisplayType(PromoCodePanel.Mode.AccountRestore);
			};
			_goPlayLinkBtn.OnClick += () => {
				SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.Mode = GoPlayLoginPanel.ModeEnum.Link;
				SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.AnimateIn();
			};
			_facebookLinkBtn.OnClick += HandleFacebookLinkBtnOnClick;
			_bgmToggleBtn.OnToggle += HandleBGMOnToggle;
			_soundToggleBtn.OnToggle += HandleSoundOnToggle;
		}

		// Both toggles are set from the saved preferences each time the panel opens.
		_bgmToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;
		_soundToggleBtn.IsOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn;

		SolvaraMonoSingleton<MainMenuBtmBar>.Instance.HighlightBtn(MainMenuBtmBar.Buttons.Settings);
	}

	private void HandleFacebookLinkBtnOnClick() {
		// Linking takes three asynchronous steps: Facebook init and login, fetching the user's id
		// and name, then linking on the game server. A failure at any step shows a dialog and
		// stops there.
		SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin(success => {
			if (!success) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
				return;
			}

			SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe((error, result) => {
				if (error != null) {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", "Failed to connect to Facebook!", "Ok", null, true, false);
					return;
				}

				// The server's failure reason is shown as it comes, in the dialog's message.
				SolvaraMonoSingleton<UserDataService>.Instance.LinkFacebookAccount(result.id, result.name, (linkSuccess, failureReason) => {
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
					if (linkSuccess) {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success", "Your account is succesfully linked to Facebook!", "Ok", null, true, false);
					}
					else {
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Not Linked", failureReason, "Ok", null, true, false);
					}
				});
			}, false);
		});
	}

	private void HandleBGMOnToggle(tk2dUIToggleButton obj) {
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn = obj.IsOn;
		// The stored preference is applied to the audio manager at once and then saved, so music
		// follows the toggle right away and on later starts.
		tk2dUIAudioManager.Instance.BgmOn = SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.BGMOn;

		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
	}

	private void HandleSoundOnToggle(tk2dUIToggleButton obj) {
		// This handler only stores and saves the preference; it does not change the audio manager.
		SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.SoundOn = obj.IsOn;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
	}
}
