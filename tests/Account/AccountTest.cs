using UnityEngine;

// What the account tests share: a new player's first launch, and the dialog.
public abstract class AccountTest : GameTest
{
	protected static DialogPanel Dialog => SolvaraMonoSingletonPanel<DialogPanel>.Instance;

	// A fresh device: PreLoadScene shows the language panel; the player confirms English.
	protected void FirstLaunch()
	{
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
	}
}
