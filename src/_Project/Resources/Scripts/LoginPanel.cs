/*
 * Runs account creation and login, with a layout chosen by region. China gets a username/password
 * form with register, login and lost-password subviews toggled by showing, hiding and
 * repositioning fields. Other regions get GoPlay, Facebook and Guest buttons. Every path first
 * passes BSNameCheckValid and then calls UserDataService. Signup results arrive in
 * HandleOnSignupComplete, while password login handles its own callback; both grant the starter
 * units and close the panel on success. _signupMethod is shared with the analytics events, and
 * _defaultUsername refills the name field whenever validation rejects it.
 */
using UnityEngine;
using System;
using GoPlaySDK;
using System.Text.RegularExpressions;

public class LoginPanel : NonStackablePanel<LoginPanel> {

	public TextMeshProTextInput NameInput;
	public GameObject NameInputHintGO;
	public GameObject LoginMethodNode;
	public tk2dUIItem GoPlayLoginBtn;
	public tk2dUIItem FacebookLoginBtn;
	public tk2dUIItem GuestLoginBtn;

	public GameObject RegisterMethodNode;
	public TextMeshProTextInput PasswordInputField;
	public TextMeshProTextInput EmailInputField;
	public tk2dUIItem BSRegisterBtn;
	public tk2dUIItem BSLoginBtn;
	public tk2dUIItem BSResetPasswordBtn;
	public tk2dUIItem BSForgetPasswordBtn;

	public Transform BindYourAcountText;
	public Transform NoSocialBindingText;

	/// <summary>
	/// Set by the GoPlay, Facebook and Guest handlers before validation and inserted into analytics
	/// events; the China form handlers never set it, so it stays empty there.
	/// </summary>
	private string _signupMethod = string.Empty;
	private bool _isInitialised;
	/// <summary>
	/// Random placeholder name; restored into NameInput after failed validation and regenerated
	/// after a failed signup.
	/// </summary>
	private string _defaultUsername;
	/// <summary>
	/// Email field position captured before the lost-password view moves the field onto the
	/// password slot; SetInitialBSLoginDisplay puts it back.
	/// </summary>
	private Vector3 _bsEmailInputPosition;

	public override void AnimateIn (float offset = 0){
		base.AnimateIn (offset);
		if(!_isInitialised){
			_isInitialised = true;

			// The integer Range excludes its upper bound, giving names from "user1" to
			// "user99999999".
			_defaultUsername = "user" + UnityEngine.Random.Range (1, 100000000);
			NameInput.Text = _defaultUsername;

			if(GameGlobals.Region == ReleaseRegion.China){
				// Captured here, before any handler can move the field.
				_bsEmailInputPosition = EmailInputField.transform.localPosition;
				LoginMethodNode.gameObject.SetActive(false);
				SetInitialBSLoginDisplay();

				BSLoginBtn.OnClick += HandleBSLoginOnClick;
				BSRegisterBtn.OnClick += HandleBSRegisterOnClick;
				BSForgetPasswordBtn.OnClick += HandleBSLostPasswordOnClick;
				BSResetPasswordBtn.OnClick += HandleBSResetPasswordOnClick;
				_backBtn.OnClick += HandleBackBtnOnClick;
			}else{
				LoginMethodNode.gameObject.SetActive(true);
				RegisterMethodNode.gameObject.SetActive(false);

				FacebookLoginBtn.OnClick += HandleFBLoginOnClick;
				GuestLoginBtn.OnClick += HandleGuestLoginOnClick;
				GoPlayLoginBtn.OnClick += HandleGoPlayLoginOnClick;

                // A GoPlay session still logged in is logged out on first display; the handler is
                // attached only for the duration of that call.
                if (GoPlaySdk.Instance.UserSession.HasLoggedIn)
                {
                    GoPlaySdk.Instance.OnLogOut += HandleOnGoPlayLogOut;
                    GoPlaySdk.Instance.LogOut();
                    GoPlaySdk.Instance.OnLogOut -= HandleOnGoPlayLogOut;
                }
				if (GameGlobals.Region == ReleaseRegion.MiddleEast) {
					// Middle East hides GoPlay and shifts the rest up. The order matters because
					// each line reads positions that later lines overwrite: Guest takes Facebook's
					// slot, Facebook takes GoPlay's slot, and both texts take the y that Facebook
					// had before it moved.
					GuestLoginBtn.transform.localPosition = FacebookLoginBtn.transform.localPosition;
					BindYourAcountText.transform.localPosition = new Vector3 (BindYourAcountText.transform.localPosition.x, FacebookLoginBtn.transform.localPosition.y, BindYourAcountText.transform.localPosition.z);

					FacebookLoginBtn.transform.localPosition = GoPlayLoginBtn.transform.localPosition;
					NoSocialBindingText.transform.localPosition = new Vector3 (NoSocialBindingText.transform.localPosition.x, GuestLoginBtn.transform.localPosition.y, NoSocialBindingText.transform.localPosition.z);
					GoPlayLoginBtn.gameObject.SetActive (false);
				}
			}
		}
		// Runs on every display, not only the first; in China the back button reappears only when
		// the register or lost-password subview opens.
		_backBtn.gameObject.SetActive(false);
	}
	/// <summary>
	/// Initial China view: name and password with login, register and forgot buttons, register
	/// placed in the reset button's slot, and the email field hidden at its saved position.
	/// </summary>
	private void SetInitialBSLoginDisplay(){
		RegisterMethodNode.gameObject.SetActive(true);
		NameInputHintGO.SetActive(false);
		PasswordInputField.gameObject.SetActive(true);
		EmailInputField.gameObject.SetActive(false);
		BSResetPasswordBtn.gameObject.SetActive(false);
		BSRegisterBtn.gameObject.SetActive(true);
		BSLoginBtn.gameObject.SetActive(true);
		BSForgetPasswordBtn.gameObject.SetActive(true);
		_backBtn.gameObject.SetActive (false);
		BSRegisterBtn.transform.localPosition = BSResetPasswordBtn.transform.localPosition;
		EmailInputField.transform.localPosition = _bsEmailInputPosition;
	}
	private void HandleBackBtnOnClick(){
		SetInitialBSLoginDisplay();
	}
	/// <summary>
	/// Validates name then password; on success it grants the same starter units as signup and
	/// closes, and a failed restore does nothing in this callback.
	/// </summary>
	private void HandleBSLoginOnClick(){
		if(!BSNameCheckValid()){
			return;
		}
		if(!BSPasswordCheckValid()){
			return;
		}
		SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingPassword(NameInput.Text, PasswordInputField.Text, (success,text)=>{
			if(success){
				// Adds the selected starter unit plus three tutorial units, then adds 4 to
				// TotalUnitsEverOwned whether or not each add actually inserted anything.
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.FUSION_UNIT);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_UNIT);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_MAT_1);
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned += 4;
				AnimateOut(true);
				if(GameGlobals.ActivateAnalytics){
					GA.API.Design.NewEvent("UA: Signup Complete: BSLogin");
				}
			}
        });
	}
	/// <summary>
	/// Works in two clicks: the first reveals the email field and back button, hides login and
	/// forgot, and moves register into login's slot; the second validates name, password and email
	/// and signs up with "0" and 0 in the social id arguments.
	/// </summary>
	private void HandleBSRegisterOnClick(){
		if(!EmailInputField.gameObject.activeSelf){
			_backBtn.gameObject.SetActive(true);
			EmailInputField.gameObject.SetActive(true);
			BSLoginBtn.gameObject.SetActive(false);
			BSForgetPasswordBtn.gameObject.SetActive(false);
			BSRegisterBtn.transform.localPosition = BSLoginBtn.transform.localPosition;
		}else{
			if(!BSNameCheckValid()){
				return;
			}
			if(!BSPasswordCheckValid()){
				return;
			}
			if(!BSEmailCheckValid()){
				return;
			}
			// Removing before adding keeps at most one subscription even after repeated clicks;
			// HandleOnSignupComplete also unsubscribes itself.
			SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
			SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
			SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", 0, EmailInputField.Text, PasswordInputField.Text);
		}
	}
	/// <summary>
	/// Lost-password view: email takes the password's place and only the reset and back buttons
	/// remain.
	/// </summary>
	private void HandleBSLostPasswordOnClick(){
		EmailInputField.transform.localPosition = PasswordInputField.transform.localPosition;
		EmailInputField.gameObject.SetActive(true);
		PasswordInputField.gameObject.SetActive(false);
		BSForgetPasswordBtn.gameObject.SetActive(false);
		BSResetPasswordBtn.gameObject.SetActive(true);
		BSLoginBtn.gameObject.SetActive(false);
		BSRegisterBtn.gameObject.SetActive(false);
		_backBtn.gameObject.SetActive(true);
	}
	private void HandleBSResetPasswordOnClick(){
		if(!BSNameCheckValid()){
			return;
		}
		if(!BSEmailCheckValid()){
			return;
		}
		// The dialog always shows the server's text; on success the simulated back click returns
		// to the initial view through HandleBackBtnOnClick.
		SolvaraMonoSingleton<UserDataService>.Instance.ForgetPassword(NameInput.Text, EmailInputField.Text, (success,text)=>{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Reset Pasword", text, "Ok");
			if(success){
				_backBtn.SimulateClick();
			}
		});
	}
    private void HandleOnGoPlayLogOut(IResult r)
    {

    }
    /// <summary>
    /// Public entry for signing up with the current GoPlay account; does nothing unless a session
    /// with a nonzero user id exists and the name is valid.
    /// </summary>
    public void AfterGoPlayNewUserShortcutCall(){
		if (GoPlaySdk.Instance.UserSession.HasLoggedIn &&
			GoPlaySdk.Instance.UserSession.CurrentUser != null &&
			GoPlaySdk.Instance.UserSession.CurrentUser.Id != 0 &&
			BSNameCheckValid()){
			SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
			SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
			SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", GoPlaySdk.Instance.UserSession.CurrentUser.Id, null, null);
		}
	}
	private void HandleGoPlayLoginOnClick(){
		_signupMethod = "GoPlay";
		// An existing GoPlay session signs up at once with its user id; otherwise GoPlayLoginPanel
		// opens in NewUser mode, in both cases only after the name passes validation.
		if (GoPlaySdk.Instance.UserSession.HasLoggedIn &&
			GoPlaySdk.Instance.UserSession.CurrentUser != null &&
			GoPlaySdk.Instance.UserSession.CurrentUser.Id != 0) {
			if (BSNameCheckValid ()) {
				SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
				SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
				SolvaraMonoSingleton<UserDataService>.Instance.Signup (NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", GoPlaySdk.Instance.UserSession.CurrentUser.Id, null, null);
			}
		} else {
			if (BSNameCheckValid ()) {
				SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.Mode = GoPlayLoginPanel.ModeEnum.NewUser;
				SolvaraMonoSingletonPanel<GoPlayLoginPanel>.Instance.AnimateIn ();
			}
		}
	}
	private void HandleFBLoginOnClick(){
		_signupMethod = "FB";
		if(!BSNameCheckValid()){
			return;
		}
		// A failed Facebook login ends silently; after login, GetMe's result id goes into Signup's
		// third argument, and a GetMe error shows a dialog.
		SolvaraMonoSingleton<SolvaraFacebook>.Instance.InitAndLogin((success)=>{
			if(success){
				SolvaraMonoSingleton<SolvaraFacebook>.Instance.GetMe((error, result)=>{
					if(error == null){
						SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
						SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
						SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, result.id, 0, null, null);
					}else{
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
						SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error","Failed to connect to Facebook!", "Ok");
					}
				}, false);
			}
		});
	}
	private void HandleGuestLoginOnClick(){
		_signupMethod = "Guest";
		if(!BSNameCheckValid()){
			return;
		}
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete += HandleOnSignupComplete;
		SolvaraMonoSingleton<UserDataService>.Instance.Signup(NameInput.Text, SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum, "0", 0, null, null);
	}
	private void HandleOnSignupComplete(bool success, string msg){
		// One-shot handler: it unsubscribes before acting, so each Signup call needs a fresh
		// subscription.
		SolvaraMonoSingleton<UserDataService>.Instance.OnSignupComplete -= HandleOnSignupComplete;
		if(!success){
			// The spinner is closed here only on failure.
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);

			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", msg, "Ok");
			// A new placeholder is drawn only if the field still holds the old one, so a name the
			// user typed is kept.
			if(NameInput.Text.Equals(_defaultUsername)){
				_defaultUsername = "user" + UnityEngine.Random.Range(1, 100000000);
				NameInput.Text = _defaultUsername;
			}
		}else{
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(SolvaraMonoSingletonPanel<InitialUnitSelectionPanel>.Instance.SelectedUnitNum);
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.FUSION_UNIT);
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_UNIT);
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(TutorialUnits.EVOLVE_MAT_1);
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.TotalUnitsEverOwned += 4;
			AnimateOut(true);
			if(GameGlobals.ActivateAnalytics){
				GA.API.Design.NewEvent("UA: Signup Complete:"+_signupMethod);
			}
		}
	}
	# region Validate Methods
	/// <summary>
	/// Shows a dialog for the first failing rule only; the character and length rules apply only in
	/// Thailand or China, while emptiness and trailing spaces are checked everywhere. Example: "ab"
	/// fails in Thailand (under 4) but passes in China. An empty name in Thailand fails the pattern
	/// first, so it gets the character message rather than the empty one.
	/// </summary>
	private bool BSNameCheckValid(){
		bool isValid = true;

		string patern = @"^[a-zA-Z0-9.\-_]+$";
		if(!System.Text.RegularExpressions.Regex.IsMatch(NameInput.Text, patern) && GameGlobals.Region == ReleaseRegion.Thailand){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			// The message is chosen by the saved preferred language: Arabic gets the
			// alphanumeric-only wording, and all others get the wording listing the allowed
			// symbols.
			switch(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage){
				case Language.Arabic:
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel ("Invalid Username", "Your username should contain only alphanumeric characters.", "Ok");
				break;
				default:
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel ("Invalid Username", "Your username can contain only alphanumeric and the following special characters [-/./_].", "Ok");
				break;
			}
			isValid = false;
		}else if(string.IsNullOrEmpty(NameInput.Text)){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Username cannot be empty.", "Ok");
			isValid = false;
		}else if(NameInput.Text.Length < 4 && GameGlobals.Region == ReleaseRegion.Thailand){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok");
			isValid = false;
		}else if(NameInput.Text.Length < 2 && GameGlobals.Region == ReleaseRegion.China){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 2 to 16 characters.", "Ok");
			isValid = false;
		}else if(NameInput.Text.Length != NameInput.Text.TrimEnd(' ').Length){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should not contain spaces at the end.", "Ok");
			isValid = false;
		}else if(NameInput.Text.Length > 16 && GameGlobals.Region == ReleaseRegion.Thailand){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 4 to 16 characters.", "Ok");
			isValid = false;
		}else if(NameInput.Text.Length > 16 && GameGlobals.Region == ReleaseRegion.China){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username", "Your username should have 2 to 16 characters.", "Ok");
			isValid = false;
		}
		// Every check is logged as valid or invalid, including those from the China form, where
		// _signupMethod is empty.
		if(GameGlobals.ActivateAnalytics){
			GA.API.Design.NewEvent("UA: "+_signupMethod+" Login Attempt:"+ (isValid?"valid":"invalid"));
		}
		// Any rejected name is replaced with the placeholder, so the typed text is lost.
		if(isValid == false){
			NameInput.Text = _defaultUsername;
		}
		return isValid;
	}

	/// <summary>
	/// Accepts passwords of 4 to 16 characters inclusive, checked by length only.
	/// </summary>
	private bool BSPasswordCheckValid(){
		bool isValid = true;
		if(PasswordInputField.Text.Length < 4){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Password", "Your password should have 4 to 16 characters.", "Ok");
			isValid = false;
		}else if(PasswordInputField.Text.Length > 16){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Password", "Your password should have 4 to 16 characters.", "Ok");
			isValid = false;
		}
		return isValid;
	}

	private bool BSEmailCheckValid(){
		bool isValid = true;
		if(EmailInputField.Text.Length < 4){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
			isValid = false;
		}else if(!EmailInputField.Text.Contains("@")){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
			isValid = false;
		}else if(EmailInputField.Text.Length - EmailInputField.Text.IndexOf("@") < 4){
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Email", "Invalid email.", "Ok");
			isValid = false;
		}
		return isValid;
	}
	# endregion
}
