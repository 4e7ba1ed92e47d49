using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;

// What the account tests share: a new player's first launch, and what the dialog and the server saw.
public abstract class AccountTest : GameTest
{
	// Each test is a new app launch: the game statics the account jobs read start as a new process has them
	// (MaintenanceService subscribes to WWWUtility.OnMaintainence once a process; the demo fills only part of Setup).
	protected AccountTest()
	{
		typeof(MaintenanceService).GetField("_runOnce", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		CoreGameManager.Setup = new CoreGameSetup();
	}

	protected static UserData User => PersistentDataController.Instance.User;

	protected static DialogPanel Dialog => SolvaraMonoSingletonPanel<DialogPanel>.Instance;

	// A fresh device: PreLoadScene shows the language panel; the player confirms English.
	protected void FirstLaunch()
	{
		Application.LoadLevel("PreLoadScene");
		Press("ConfirmBtn");
	}

	// The server stand-in's own data file for an endpoint, changed for this test.
	protected void ChangeAnswer(string endpoint, Action<JObject> change)
	{
		var json = JObject.Parse(DataFile(endpoint));
		change(json);
		Server.SetAnswer(endpoint, json.ToString());
	}

	protected static string DataFile(string endpoint) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", endpoint + ".json"));

	protected int Count(string endpoint)
	{
		lock (Server.Requests) return Server.Requests.Count(r => r.path == endpoint);
	}
}
