/*
 * Logs in or registers through the GoPlaySDK, then, depending on Mode, continues new-user login,
 * restores the account or links it. AnimateIn wires the buttons once, adds the SDK event handlers
 * on every show (AnimateOut removes them), logs out any session and lays out the buttons for the
 * mode. Registration takes two clicks: the first reveals the email and referral fields, the second
 * registers. A successful registration then logs in with the same credentials, which leads to
 * HandleOnGoPlayLogin. Failures show a dialog and log out.
 */
using System;
using UnityEngine;

public class GoPlayLoginPanel : NonStackablePanel<GoPlayLoginPanel>
{
	public tk2dUIItem GoPlayNodeBackBtn;
	public TextMeshProTextInput GoPlayUsernameInput;
	public TextMeshProTextInput PasswordInput;
	public TextMeshProTextInput EmailInput;
	public TextMeshProTextInput ReferralInput;
	public tk2dUIItem GoPlayLoginBtn;
	public tk2dUIItem GoPlayRegisterBtn;
	public Transform RegisterBtnInitPos;
	public Transform LoginBtnInitPos;

	[NonSerialized]
	public ModeEnum Mode = ModeEnum.NewUser;

	private bool _isInitialised = false;

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			GoPlayLoginBtn.OnClick += HandleGoPlayLoginOnClick;
			GoPlayRegisterBtn.OnClick += HandleGoPlayRegisterOnClick;
			GoPlayNodeBackBtn.OnClick += HandleBackBtnOnClick;
		}
		// Added on every show, so AnimateOut must run between shows for each event to reach a
		// handler only once.
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin += HandleOnGoPlayLogin;
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnRegister += HandleOnGoPlayRegister;
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogOut += HandleOnLogOut;

		// Logs out any previous session so the user always starts a fresh login.
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut();
		// Restore mode only allows login, so the login button moves into the register button's
		// place.
		if (Mode == ModeEnum.Restore)
		{
			GoPlayRegisterBtn.gameObject.SetActive(false);
			GoPlayLoginBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
		}
		else
		{
			GoPlayRegisterBtn.gameObject.SetActive(true);
			GoPlayLoginBtn.transform.localPosition = LoginBtnInitPos.localPosition;
			GoPlayRegisterBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
		}

		EmailInput.gameObject.SetActive(false);
		ReferralInput.gameObject.SetActive(false);
		GoPlayLoginBtn.gameObject.SetActive(true);
		GoPlayRegisterBtn.transform.localPosition = RegisterBtnInitPos.localPosition;
	}

	/// <summary>
	/// Back returns to the screen that opened the panel for each mode: LoginPanel for NewUser,
	/// closing for Restore, SettingsPanel for Link.
	/// </summary>
	private void HandleBackBtnOnClick()
	{
		if (Mode == ModeEnum.NewUser)
		{
			SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn(0f);
		}
		else if (Mode == ModeEnum.Restore)
		{
			AnimateOut(true);
		}
		else if (Mode == ModeEnum.Link)
		{
			SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn(0f);
		}
	}

	public override void AnimateOut(bool setInactiveAfterAnimateOut)
	{
		// Removes the handlers only when the SDK singleton's Reference is set.
		if (GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Reference)
		{
			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogin -= HandleOnGoPlayLogin;
			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnRegister -= HandleOnGoPlayRegister;
			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.OnLogOut -= HandleOnLogOut;
		}
        base.AnimateOut(setInactiveAfterAnimateOut);
            
	}

	private void HandleGoPlayLoginOnClick()
	{
		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);
		GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Login(GoPlayUsernameInput.Text, PasswordInput.Text);
	}

	private void HandleGoPlayRegisterOnClick()
	{
		// A hidden login button means the first register click already revealed the email and
		// referral fields, so this click registers.
		if (!GoPlayLoginBtn.gameObject.activeSelf)
		{
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateIn(0f);
			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Register(GoPlayUsernameInput.Text, PasswordInput.Text, EmailInput.Text, null,
			                                                           GoPlaySDK.Gender.Other, ReferralInput.Text);
		}
		else
		{
			GoPlayLoginBtn.gameObject.SetActive(false);
			// The register button takes the login button's place.
			GoPlayRegisterBtn.transform.localPosition = GoPlayLoginBtn.transform.localPosition;
			EmailInput.gameObject.SetActive(true);
			ReferralInput.gameObject.SetActive(true);
		}
	}

	private void HandleOnLogOut(GoPlaySDK.IResult result)
	{

	}

	/// <summary>
	/// A successful registration chains into Login. The spinner stays up until HandleOnGoPlayLogin
	/// hides it.
	/// </summary>
	private void HandleOnGoPlayRegister(GoPlaySDK.IResult result)
	{
		if (result.Succeeded)
		{
			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.Login(GoPlayUsernameInput.Text, PasswordInput.Text);
		}
		else
		{
			SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Go Play Error",
			                                                        result.Message == null ? result.ErrorCode.ToString() : result.Message
			                                                        , "Ok", null, true, false);

			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut();
		}
	}

	private void HandleOnGoPlayLogin(GoPlaySDK.IResult result)
	{
		// Hides the spinner before branching, for both success and failure.
		SolvaraMonoSingletonPanel<LoadSpinnerDialogPanel>.Instance.AnimateOut(true);
		if (result.Succeeded)
		{
			if (Mode == ModeEnum.NewUser)
			{
				SolvaraMonoSingletonPanel<LoginPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<LoginPanel>.Instance.AfterGoPlayNewUserShortcutCall();
			}
			else if (Mode == ModeEnum.Restore)
			{
				// Restores using the SDK user id. On failure it only logs out, and the panel stays
				// open.
				SolvaraMonoSingleton<UserDataService>.Instance.RestoreUsingGoPlay(
					GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.UserSession.CurrentUser.Id,
					(success, message) =>
					{
						if (success)
						{
							AnimateOut(true);
						}
						else
						{
							GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut();
						}
					});
			}
			else if (Mode == ModeEnum.Link)
			{
				// The outcome is handled in OnGoPlayLinkOnComplete.
				SolvaraMonoSingleton<UserDataService>.Instance.LinkGoPlayAccount(
					GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.UserSession.CurrentUser.Id, OnGoPlayLinkOnComplete);
			}

		}
		else
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Go Play Error",
			                                                        result.Message == null ? result.ErrorCode.ToString() : result.Message
			                                                        , "Ok", null, true, false);

			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut();
		}
	}

	private void OnGoPlayLinkOnComplete(bool success, string message)
	{
		if (success)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
			                                                        "Your account is succesfully linked to a GoPlay Account!",
			                                                        "Ok", null, true, false);
			// The success dialog opens first, then the panel closes.
			AnimateOut(true);
		}
		else
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			// A failed link shows the service's message with no title and logs out of GoPlay.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel(null, message, "Ok", null, true, false);

			GoPlaySDK.Singleton<GoPlaySDK.GoPlaySdk>.Instance.LogOut();
		}
	}

	/// <summary>
	/// The explicit values fix each mode's number.
	/// </summary>
	public enum ModeEnum
	{
		NewUser = 0,
		Link = 1,
		Restore = 2,
	}
}
