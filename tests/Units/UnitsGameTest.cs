using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

// The Units group's set-up: the server's user changed for one test, and taps on the units panels.
public abstract class UnitsGameTest : GameTest
{
	// Boots a returning player whose server user is the stand-in's, changed by change (the mail poll reports the same currencies).
	protected void BootWith(Action<JObject> change)
	{
		var user = Data("dataUser");
		change(user);
		Server.SetAnswer("dataUser", user.ToString());
		var mail = Data("mailGet");
		mail["Currencies"] = user["Currencies"];
		Server.SetAnswer("mailGet", mail.ToString());
		BootToMainMenu();
	}

	protected static void AddUnit(JObject user, string id, int unitNum, int exp)
	{
		((JArray)user["Units"]).Add(new JObject { ["_id"] = id, ["UnitNum"] = unitNum, ["Exp"] = exp });
	}

	protected static UnitSelectionGridUnitIcon[] Icons(UnitsSelectionGrid grid) =>
		grid.QuickScrollArea.ScrollListItemInstances.Cast<UnitsSelectionGridScrollItemRow>().SelectMany(r => r.UnitIcons).ToArray();

	// Taps the shown icon of this unit.
	protected void TapUnit(UnitsSelectionGrid grid, string mongoId)
	{
		Icons(grid).First(i => i.gameObject.activeInHierarchy && i.AssociatedPlayerUnitData != null && i.AssociatedPlayerUnitData.MongoId == mongoId).UIItem.SimulateClick();
		Run(0.5f);
	}

	// Taps the shown button of this name on this panel.
	protected void Tap(Component panel, string button)
	{
		panel.GetComponentsInChildren<tk2dUIItem>().First(i => i.name == button && i.gameObject.activeInHierarchy).SimulateClick();
		Run(0.5f);
	}

	// The bottom bar's Units button, then this button of UnitsPanel.
	protected void OpenUnits(string button)
	{
		Press("UnitsBtn");
		Run(1f);
		Tap(UnitsPanel.Instance, button);
		Run(0.5f);
	}

	protected void TapDialogOk()
	{
		DialogPanel.Instance.OkBtn.SimulateClick();
		Run(0.5f);
	}
}
