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

	// A new device's language, then the demo battle as a user plays it from the start (README): Ross's lines, the
	// shots, the skills the hand points at, the capture and the stage end, each given as the start gives it.
	protected void PlayDemo()
	{
		string line = " --wait 1 --press _fullscreenBtn", shot = " --wait 1 --drag 540,500,540,200";
		string[] inputs = ("--press ConfirmBtn --press StartGameBtn --wait 3" + Repeat(line, 10) + Repeat(line + shot, 15) + Repeat(line, 3)
			+ " --wait 2 --press UnitIcons0/UIItem --press OkBtn --wait 4 --press UnitIcons2/UIItem --press OkBtn"
			+ Repeat(line + shot, 14) + Repeat(line, 11) + " --press UserLevelUpDialogPanel/_backBtn --wait 1"
			+ " --press UserLevelUpDialogPanel/_backBtn --wait 3 --press UnitDescriptionPanel/_backBtn --wait 2"
			+ " --press StageEndPanel/_okBtn").Split(' ');
		for (int i = 0; i < inputs.Length; i += 2)
			UserInput(inputs[i], inputs[i + 1]);
	}

	static string Repeat(string inputs, int times) => string.Concat(System.Linq.Enumerable.Repeat(inputs, times));
}
