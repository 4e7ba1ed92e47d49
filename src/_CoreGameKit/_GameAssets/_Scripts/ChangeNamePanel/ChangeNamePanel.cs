/*
 * Renames the user. AnimateIn wires the buttons once and shows the cost: free the first time, 100
 * gems afterwards. Confirm runs BSNameCheckValid, then the gem check, then RenameUsername. A gem
 * shortfall opens a dialog that can lead to the shop. A successful rename shows a dialog whose Ok
 * resets the user data service and reloads the preload scene.
 */
using System.Text.RegularExpressions;
using UnityEngine;

public class ChangeNamePanel : NonStackablePanel<ChangeNamePanel>
{
	public TextMeshProTextInput NameInput;

	public GameObject AlphaNumericHint;

	public tk2dUIItem ConfirmBtn;

	public TMPro.TextMeshPro CostTextmesh;
	public tk2dSprite GemSprite;

	/// <summary>
	/// Keeps the click handlers from being added again on later shows, which would run Confirm
	/// several times per click.
	/// </summary>
	private bool _isInitialised = false;

	public override void AnimateIn(float offset = 0)
	{
		base.AnimateIn(offset);

		if (!_isInitialised)
		{
			_isInitialised = true;
			ConfirmBtn.OnClick += HandleConfirmOnClick;

			_backBtn.OnClick += () => AnimateOut(true);

			// China hides the character hint, which matches BSNameCheckValid applying the
			// character rule only in Calsaria.
			if (GameGlobals.Region == ReleaseRegion.China)
			{
				AlphaNumericHint.SetActive(false);
			}
		}

		// The 100 shown here matches the gem check in HandleConfirmOnClick. The label x position
		// is moved to make room for the gem sprite.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0)
		{
			GemSprite.gameObject.SetActive(true);
			CostTextmesh.text = "100";

			var temp = CostTextmesh.transform.localPosition;
			temp.x = -17;
			CostTextmesh.transform.localPosition = temp;
		}
		else
		{
			GemSprite.gameObject.SetActive(false);
			CostTextmesh.text = "1st time FREE";

			var temp = CostTextmesh.transform.localPosition;
			temp.x = 0;
			CostTextmesh.transform.localPosition = temp;
		}
	}

	void HandleConfirmOnClick()
	{
		if (!BSNameCheckValid())
		{
			return;
		}

		// Only renames after the first need gems. The first rename skips this check.
		if (SolvaraMonoSingleton<PersistentDataController>.Instance.User.TotalNameChanges > 0 &&
		    SolvaraMonoSingleton<PersistentDataController>.Instance.User.Currencies.Gems < 100)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Battle",
				"Not enough gems...\nDo you wish to purchase some?", "Ok", "Cancel", true, true);

			// Both handlers are added here, and each handler removes both, so neither fires again
			// on a later dialog.
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick +=
				HandlePurchaseGemOnClick;
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick +=
				HandlePurchaseGemCancelOnClick;
			return;
		}

		// Trimming removes leading spaces, which pass validation outside Calsaria. Trailing spaces
		// were already rejected by BSNameCheckValid.
		var nameToRename = NameInput.Text.Trim();

		// arg1 reports success. On failure, arg2 is shown as the error text.
		SolvaraMonoSingleton<UserDataService>.Instance.RenameUsername(nameToRename, (arg1, arg2) =>
		{
			if (arg1)
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Success",
					"Your username has been changed!\nBattle Spheres will re-load.", "Ok", null,
					true, false);

				if (GameGlobals.ActivateAnalytics)
				{
					var userUpdateProperties = new System.Collections.Generic.Dictionary<string, object>(2);
					userUpdateProperties ["username"] = nameToRename;

					Mixpanel.SendProfile ("$set", userUpdateProperties);
				}


				// Ok on the success dialog leads to the reset and reload.
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick +=
					HandleAfterChangeNameOkOnClick;
			}
			else
			{
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
				SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Error", arg2, "Ok",
					null, true, false);
			}
		});
	}

	private void HandleAfterChangeNameOkOnClick()
	{
		// Removes the handler before reloading, so it does not stay attached to the dialog's
		// button.
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -= HandleAfterChangeNameOkOnClick;
		SolvaraMonoSingleton<UserDataService>.Instance.Reset();
		Application.LoadLevel("PreloadScene");
	}

	void HandlePurchaseGemOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -=
			HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -=
			HandlePurchaseGemCancelOnClick;

		SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0f);

		SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(
			ShopPanel.SelectionStateEnum.Gems);
	}

	void HandlePurchaseGemCancelOnClick()
	{
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.OkBtn.OnClick -=
			HandlePurchaseGemOnClick;
		SolvaraMonoSingletonPanel<DialogPanel>.Instance.CancelBtn.OnClick -=
			HandlePurchaseGemCancelOnClick;
	}

	// Ensure the username is valid. Returns false and displays a message box if not
	bool BSNameCheckValid()
	{
		// The checks run in order and only the first failure shows a message. The regex allows one
		// or more letters, digits, '.', '-' or '_'. In Calsaria an empty name fails the regex
		// first, so the empty-name message is reached only in other regions. For example, "ab" in
		// Calsaria passes the regex and then fails the 4-character minimum. "ab " in China passes
		// the 2-character minimum and then fails the trailing-space check. Regions other than
		// Calsaria and China get only the empty and trailing-space checks.
		bool result = true;

		string match = "^[a-zA-Z0-9.\\-_]+$";

		if (!Regex.IsMatch(NameInput.Text, match) && GameGlobals.Region == ReleaseRegion.Calsaria)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);

			// Arabic users get wording that leaves out the special characters.
			switch (SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage)
			{
				case Language.Arabic:
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
						"Your username should contain only alphanumeric characters.",
						"Ok", null, true, false);
					break;
				default:
					SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
						"Your username can contain only alphanumeric and the following special characters [-/./_].",
						"Ok", null, true, false);
					break;
			}
			result = false;
		}
		else if (NameInput.Text.Length <= 0)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Username cannot be empty.", "Ok", null, true, false);
			result = false;
		}
		else if (NameInput.Text.Length < 4 && GameGlobals.Region == ReleaseRegion.Calsaria)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Your username should have 4 to 16 characters.", "Ok", null, true, false);
			result = false;
		}
		else if (NameInput.Text.Length < 2 && GameGlobals.Region == ReleaseRegion.China)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Your username should have 2 to 16 characters.", "Ok", null, true, false);
			result = false;
		}
		else if (NameInput.Text.Length != NameInput.Text.TrimEnd(' ').Length)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Your username should not contain spaces at the end.", "Ok", null, true, false);
			result = false;
		}
		else if (NameInput.Text.Length > 16 && GameGlobals.Region == ReleaseRegion.Calsaria)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Your username should have 4 to 16 characters.", "Ok", null, true, false);
			result = false;
		}
		else if (NameInput.Text.Length > 16 && GameGlobals.Region == ReleaseRegion.China)
		{
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<DialogPanel>.Instance.UpdatePanel("Invalid Username",
				"Your username should have 2 to 16 characters.", "Ok", null, true, false);
			result = false;
		}

		return result;
	}
}
