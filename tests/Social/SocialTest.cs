using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

// What the social tests share: the main menu reached as a returning player, the panels' list items from the
// prefabs their scenes hold, and what the dialog and the server saw.
public abstract class SocialTest : GameTest
{
	protected static PanelBase Shown => NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;

	protected static string DialogText => SolvaraMonoSingletonPanel<DialogPanel>.Instance.DialogBoxText.text;

	protected static string RewardText => Child<TMPro.TextMeshPro>(RewardCollectionPanel.Instance, "DialogBoxText").text;

	protected static UserData User => PersistentDataController.Instance.User;

	// The server's user (dataUser) with a change made to it.
	protected void GiveUser(Action<JObject> change)
	{
		var user = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data", "dataUser.json")));
		change(user);
		Server.SetAnswer("dataUser", user.ToString());
	}

	// Boots into the main menu and closes the login calendar the boot shows, with its back button.
	protected void BootAndCloseCalendar()
	{
		BootToMainMenu();
		RunUntil(() => Shown is CalendarPanel);
		Shown.BackBtn.SimulateClick();
		RunUntil(() => Shown == null);
	}

	// The panel's list gets the scroll item prefab its scene holds, before the panel is shown; returns the items.
	protected static T[] Items<T>(Component panel) where T : SolvaraMonoBehaviour
	{
		var quick = panel.GetComponentInChildren<tk2dUIQuickScrollableArea>();
		if (quick.ScrollItemTemplate is not T)
			quick.ScrollItemTemplate = ((GameObject)Object.Instantiate(Resources.Load(typeof(T).Name))).GetComponent<T>();
		return quick.ScrollListItemInstances.Cast<T>().ToArray();
	}

	protected static T Child<T>(Component panel, string name) where T : Component
		=> panel.GetComponentsInChildren<T>(true).First(c => c.name == name);

	protected int Count(string endpoint)
	{
		lock (Server.Requests) return Server.Requests.Count(r => r.path == endpoint);
	}
}
