/*
 * Shows a language picker whose toggle group maps indices 0–4 to English, Simplified Chinese,
 * Traditional Chinese, Thai and Vietnamese. On first display it wires the buttons and preselects
 * the saved preference, or a region default when none is saved. On confirm it stores the chosen
 * language in the persistent user data and asks DynamicAssetsManager to pull a language pack. It
 * then reloads scene 0 after a 0.3 s fade, unless scene 0 is already loaded, and closes the panel.
 */
using UnityEngine;

public class LanguagePanel : NonStackablePanel<LanguagePanel> {
	public tk2dUIItem ConfirmBtn;
	public tk2dUIToggleButtonGroup LanguageBtnGrp;
	/// <summary>
	/// Set on the first AnimateIn so later openings do not attach the same click handlers again.
	/// </summary>
	private bool _isInitialised;

	public override void AnimateIn(float offset = 0){
		base.AnimateIn(offset);
		if(!_isInitialised){
			_isInitialised = true;
			// The comparison ignores case; in the preload scene there is no menu to return to, so
			// the back button is hidden instead of wired to the home button.
			if(Application.loadedLevelName.Equals("PreloadScene",System.StringComparison.OrdinalIgnoreCase)){
				_backBtn.gameObject.SetActive(false);
			}else{
				_backBtn.gameObject.SetActive(true);
				_backBtn.OnClick += ()=>{SolvaraMonoSingleton<MainMenuBtmBar>.Instance.TriggerHomeBtn();};
			}
			ConfirmBtn.OnClick += HandleChooseLanguageOnClick;
			// The index chosen here must match the order the confirm handler reads: 0 English, 1
			// ChineseSimplified, 2 ChineseTraditional, 3 Thai, 4 Vietnamese.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.Undefined){
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English){
					LanguageBtnGrp.SelectedIndex = 0;
				}else if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseSimplified){
					LanguageBtnGrp.SelectedIndex = 1;
				} else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.ChineseTraditional) {
					LanguageBtnGrp.SelectedIndex = 2;
				} else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Thai) {
					LanguageBtnGrp.SelectedIndex = 3;
				} else if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Vietnamese) {
					LanguageBtnGrp.SelectedIndex = 4;
				}
			}else{
				// With no saved preference, Thailand preselects 0 (English) and China preselects 1
				// (ChineseSimplified); any other region leaves the group's current selection
				// untouched.
				switch(GameGlobals.Region){
					case ReleaseRegion.Thailand:
						LanguageBtnGrp.SelectedIndex = 0;
						break;
					case ReleaseRegion.China:
						LanguageBtnGrp.SelectedIndex = 1;
						break;
				}
			}
		}
	}
	/// <summary>
	/// Each branch compares the selection with a stored language and only writes and reloads when
	/// they differ; any valid index then falls through to closing the panel.
	/// </summary>
	private void HandleChooseLanguageOnClick(){
		if(LanguageBtnGrp.SelectedIndex == 0){
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English){
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.English;
				// Unlike the other branches, English pulls a pack only when some language pack is
				// already loaded, i.e. CurrentLanguage is not Undefined.
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Undefined){
					SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack(true);
				}
				// From any scene other than index 0 the game fades for 0.3 s and restarts at scene
				// 0 so the new language applies; in scene 0 itself no reload happens.
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		}else if(LanguageBtnGrp.SelectedIndex == 1){
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.ChineseSimplified){
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseSimplified;
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack(true);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		}else if(LanguageBtnGrp.SelectedIndex == 2){
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.ChineseTraditional){
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.ChineseTraditional;
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack(true);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		} else if (LanguageBtnGrp.SelectedIndex == 3) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Thai) {
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Thai;
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack (true);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		} else if (LanguageBtnGrp.SelectedIndex == 4) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.CurrentLanguage != Language.Vietnamese) {
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage = Language.Vietnamese;
				SolvaraMonoSingleton<DynamicAssetsManager>.Instance.PullLanguagePack (true);
				if (Application.loadedLevel != 0) {
					FadeCamera.FadeOut (0.3f, () => {
						Application.LoadLevel (0);
					});
				}
			}
		} else {
			// A selection outside 0–4 leaves the panel open.
			return;
		}

		// Also reached when the chosen language already matched, so confirming an unchanged choice
		// just closes the panel.
		AnimateOut(true);
	}
}
