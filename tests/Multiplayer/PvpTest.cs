using UnityEngine;

// What the multiplayer tests share: the main menu reached as a returning player (optionally one of a higher level,
// answered by the server), the battle tower opened from its map nodes, and the loading screen's tap.
public abstract class PvpTest : GameTest
{
	// Boots into the main menu (the server's user with this much exp, if given, one who has fought in the arena before)
	// and closes the login calendar.
	protected void Boot(int exp = 0)
	{
		if (exp > 0)
			ChangeAnswer("dataUser", user => {
				user["Progression"]["Exp"] = exp;
				user["Records"]["ServerUpdated"]["ArenaStagesAttempted"] = 1;
			});
		BootAndCloseCalendar();
		RunUntil(() => MainMenuManager.Instance.PopUpQueue.Count == 0); // the rest of the boot's popups run out
	}

	// Waits for the loading screen's "Tap to Continue" and taps it, then for the scene it loads.
	protected void TapToContinue(string scene)
	{
		Press("_continueBtn");
		RunUntil(() => Application.loadedLevelName == scene);
	}

	// The map's tower portal, then the tower world's node of this stage: the panel on that stage.
	protected void OpenBattleTower(int stage = 1)
	{
		Press("TowerPortalNode");
		RunUntil(() => AdventureMap.Instance.CurWorldId == GameGlobals.BATTLE_TOWER_WORLD_ID);
		AdventureMap.Instance.FindNode(GameGlobals.BATTLE_TOWER_WORLD_ID, AdvMapNodeType.BattleTowerStage, stage).UIItem.SimulateClick();
		RunUntil(() => BattleTowerPanel.Instance.IsShowing);
	}

	// The stage tab's team slot, then the unit at this place of the inventory tab's grid (0 = remove).
	protected static void PickTowerUnit(int slot, int gridIdx)
	{
		BattleTowerPanel.Instance.StageTab.UnitIcons[slot].Btn.SimulateClick();
		var grid = Field<UnitsSelectionGrid>(BattleTowerPanel.Instance.InventoryTab, "_unitsSelectionGrid");
		((UnitsSelectionGridScrollItemRow)grid.QuickScrollArea.ScrollListItemInstances[gridIdx / 5]).UnitIcons[gridIdx % 5].UIItem.SimulateClick();
	}
}
