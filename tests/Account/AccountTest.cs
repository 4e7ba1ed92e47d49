using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

// What the account tests share: a new player's first launch, and what the dialog and the server saw.
public abstract class AccountTest : GameTest
{
	protected static DialogPanel Dialog => SolvaraMonoSingletonPanel<DialogPanel>.Instance;

	// A fresh device: PreLoadScene shows the language panel; the player confirms English.
	protected void FirstLaunch()
	{
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
	}

	protected static string DataFile(string endpoint) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", endpoint + ".json"));
}
