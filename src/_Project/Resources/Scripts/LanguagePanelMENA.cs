/*
 * Shows a two-option language picker, where index 0 is English and index 1 is Arabic, and wires
 * its buttons once on first display. Confirming English stores the preference and requests IAP
 * package data, while confirming Arabic stores the preference and pulls a language pack. Either
 * change reloads scene 0 after a fade unless already there, and the panel closes.
 */
using UnityEngine;

public class LanguagePanelMENA : NonStackablePanel<LanguagePanelMENA> {
	public tk2dUIItem ConfirmBtn;
	public tk2dUIToggleButtonGroup LanguageBtnGrp;
	private bool _isInitialised;

	public override void AnimateIn(float offset = 0){
		base.AnimateIn(offset);
		if(!_isInitialised){
			_isInitialised = true;
			// In the preload scene the back button is hidden; elsewhere it triggers the main
			// menu's home button.
			if(Application.loadedLevelName.Equals("PreloadScene",System.StringComparison.OrdinalIgnoreCase)){
				_backBtn.gameObject.SetActive(false);
			}else{
				_backBtn.OnClick += ()=>{SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();};
			}
			ConfirmBtn.OnClick += HandleChooseLanguageOnClick;
		}
	}
	private void HandleChooseLanguageOnClick(){
		if(LanguageBtnGrp.SelectedIndex == 0){
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English){
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.English;
				// The English branch requests IAP package data with a null argument rather than
				// pulling a language pack.
				SolvaraMonoSingleton<IAPService>.Instance.GetIAPPackageData(null);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		}else if (LanguageBtnGrp.SelectedIndex == 1) {
			// Arabic is skipped when the loaded pack is already Arabic, whereas English is skipped
			// when the saved preference is already English.
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Arabic) {
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Arabic;
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack (true);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		} else {
			// Any index other than 0 or 1 keeps the panel open.
			return;
		}

		AnimateOut(true);
	}
}
