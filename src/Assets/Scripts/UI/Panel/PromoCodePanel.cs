/*
 * A panel where the player types a code that goes to UserDataService either as a referral id or
 * for an account restore, depending on the reply. SetDisplayType picks the mode, which sets the
 * frame height, the restore hint and where Back leads. Codes beginning with 'A' are checked
 * locally before EnterReferralCode is called. The reply arrives through OnUsePromoCodeComplete,
 * which is subscribed on the first showing and removed in OnDestroy. A reply carrying a MongoId
 * stores it, and once Ok is pressed the services are reset and the preload scene reloads.
 */
using TMPro;
using UnityEngine;

public class PromoCodePanel : NonStackablePanel<PromoCodePanel> {

	public enum Mode {
		ReferralId, AccountRestore
	}

	[SerializeField]
	private tk2dSlicedSprite _frame;
	[SerializeField]
	private TextMeshProTextInput _input;
	[SerializeField]
	private tk2dUIItem _submitBtn;
	[SerializeField]
	private GameObject _restoreAcctInfoTextGO;

	private bool _isInitialised;
	/// <summary>
	/// Defaults to ReferralId, the first enum value, until SetDisplayType is called. The Back
	/// handler reads it at click time.
	/// </summary>
	private Mode _mode;

	public void SetDisplayType(Mode mode) {
		this._mode = mode;

		Vector2 dimensions = this._frame.dimensions;
		// Restore mode uses the taller frame (1050 versus 750) to make room for the restore info
		// text.
		dimensions.y = mode == Mode.AccountRestore ? 1050.0f : 750.0f;
		this._frame.dimensions = dimensions;

		this._restoreAcctInfoTextGO.SetActive(mode == Mode.AccountRestore);
	}

	public override void AnimateIn(float offset = 0.0f) {
		base.AnimateIn(offset);

		if (!this._isInitialised) {
			this._isInitialised = true;

			_submitBtn.OnClick += HandleSubmitBtnOnClick;
			_backBtn.OnClick += () => {
				if (this._mode == Mode.ReferralId) {
					SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn();
				}
				else {
					SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn();
				}
			};

			SolvaraMonoSingleton<UserDataService>.Instance.OnUsePromoCodeComplete += HandleUsePromoCodeComplete;
		}

		_input.Text = string.Empty;
	}

	protected override void OnDestroy() {
		// Unsubscribes only while the service still exists; the subscription is made once and
		// lasts across showings.
		if (SolvaraMonoSingleton<UserDataService>.Reference) {
			SolvaraMonoSingleton<UserDataService>.Reference.OnUsePromoCodeComplete -= HandleUsePromoCodeComplete;
		}
		base.OnDestroy();
	}

	private void HandleSubmitBtnOnClick() {
		string referralID = string.Empty;
		// A leading 'A' marks an encoded referral id. The id must not be claimed already, the rest
		// must pass HashCheck, and the decoded number must differ from the player's own
		// ReferralId. Any other text, including empty text, is sent unchanged.
		if (_input.Text.StartsWith("A")) {
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralClaimed) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
					"You have already referred someone.", "Ok", null, true);
				return;
			}

			// Takes everything after the 'A', so 'A12B' gives '12B'.
			string buf = _input.Text.Substring(1, _input.Text.Length - 1);
			if (!Base36Encoder.HashCheck(buf)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
					"Not a valid Id.", "Ok", null, true);
				return;
			}

			referralID = Base36Encoder.Base36Decode(buf).ToString();
			if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.ReferralId.Equals(referralID, System.StringComparison.Ordinal)) {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
					"Cannot enter your own Referral Id.", "Ok", null, true);
				return;
			}
		}
		else {
			referralID = _input.Text;
		}

		SolvaraMonoSingleton<UserDataService>.Instance.EnterReferralCode(referralID);
	}

	/// <summary>
	/// Failure always shows the invalid-id message. A reply with text and a MongoId longer than one
	/// character is treated as an account restore. Text alone is shown as a social message, and no
	/// text gives a plain 'Success!'.
	/// </summary>
	private void HandleUsePromoCodeComplete(bool success, UserDataService.PromoCodeReturnData returnData) {
		if (!success) {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error",
				"Not a valid Id.", "Ok", null, true);
			return;
		}

		if (returnData != null && returnData.Text != null) {
			if (returnData.MongoId != null && returnData.MongoId.Length > 1) {
				SolvaraMonoSingleton<PersistentDataController>.Instance.User.MongoId = returnData.MongoId;
				SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("RESTORE",
					returnData.Text, "Ok", null, true);
				// This extra Ok handler starts the restore, so the reset happens only after the
				// player dismisses the dialog.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick += AccountRestoreOkDialogOkBtn;
			}
			else {
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
					returnData.Text, "Ok", null, true);
			}
		}
		else {
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0.0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Social",
				"Success!", "Ok", null, true);
		}
	}

	/// <summary>
	/// Unsubscribes first so later dialogs' Ok buttons do not repeat the reset. It then resets each
	/// listed service and loads PreloadScene after the new MongoId has been saved locally.
	/// </summary>
	private void AccountRestoreOkDialogOkBtn() {
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= AccountRestoreOkDialogOkBtn;

		// reset
		SolvaraMonoSingleton<WorldDataService>.Instance.Reset();
		SolvaraMonoSingleton<UnitDataService>.Instance.Reset();
		SolvaraMonoSingleton<UserDataService>.Instance.Reset();
		SolvaraMonoSingleton<GeneralService>.Instance.Reset();
		SolvaraMonoSingleton<ArenaService>.Instance.Reset();
		SolvaraMonoSingleton<ShopService>.Instance.Reset();
		SolvaraMonoSingleton<IAPService>.Instance.Reset();
		SolvaraMonoSingleton<DynamicAssetsManager>.Instance.Reset();

		// reload
		Application.LoadLevel("PreloadScene");
	}

}
